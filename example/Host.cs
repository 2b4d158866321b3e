// The host's part, as the plug-in loader and the game would play it: the plug-in on an object that
// outlives every scene, a level with ground and a campfire ahead, scouts, and the frame loop.
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TORBEVIK;

public static class Host
{
    public static GameObject Ground;
    public static GameObject Fire;
    private static int _views;

    public static void LoadPlugin()
    {
        GameObject manager = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(manager);
        manager.AddComponent<Plugin>();
    }

    // this client is master of a room of these players, and a new level loads
    public static void Level(params string[] players)
    {
        List<Player> room = new List<Player>();
        for (int i = 0; i < players.Length; i++) room.Add(new Player { ActorNumber = i + 1, NickName = players[i] });
        PhotonNetwork.IsMasterClient = true;
        PhotonNetwork.PlayerList = room.ToArray();
        SceneManager.LoadScene("Level");
        _views = 0;
        Ground = Box(0f, -0.5f, 0f, 60f, 1f, 60f);
        MapHandler map = new GameObject("Map").AddComponent<MapHandler>();
        GameObject root = new GameObject("Campfire root");
        Fire = new GameObject("Campfire");
        Fire.transform.position = new Vector3(0f, 0f, 50f);
        Fire.transform.SetParent(root.transform);
        Fire.AddComponent<Campfire>();
        map.campfireRoots = new GameObject[] { root };
    }

    public static GameObject Box(float x, float y, float z, float width, float height, float depth)
    {
        GameObject box = new GameObject("Box");
        box.transform.position = new Vector3(x, y, z);
        box.AddComponent<BoxCollider>().size = new Vector3(width, height, depth);
        return box;
    }

    // a player-controlled scout standing with its feet at y, owned by the room's player of that name
    public static Character Scout(string name, float x, float y, float z)
    {
        GameObject body = new GameObject(name);
        body.transform.position = new Vector3(x, y + 1f, z);
        PhotonView view = body.AddComponent<PhotonView>();
        view.ViewID = ++_views;
        view.Owner = new Player { ActorNumber = 1000 + _views, NickName = name };
        foreach (Player p in PhotonNetwork.PlayerList) if (p.NickName == name) view.Owner = p;
        body.AddComponent<CharacterSyncer>();
        Character scout = body.AddComponent<Character>();
        scout.IsPlayerControlled = true;
        return scout;
    }

    // a player joins the room, and its scout comes in on the ground at x, z
    public static Character Joiner(string name, float x, float z)
    {
        List<Player> room = new List<Player>(PhotonNetwork.PlayerList);
        room.Add(new Player { ActorNumber = room.Count + 1, NickName = name });
        PhotonNetwork.PlayerList = room.ToArray();
        return Scout(name, x, 0f, z);
    }

    // frames of 50 ms; the standing scouts' owners send a grounded sync packet every frame
    public static void Frames(float seconds, params Character[] standing)
    {
        int frames = (int)(seconds * 20f + 0.5f);
        for (int i = 0; i < frames; i++)
        {
            foreach (Character c in standing) c.GetComponent<CharacterSyncer>().OnDataReceived(new CharacterSyncData { isGrounded = true });
            Time.Step(0.05f);
        }
    }
}
