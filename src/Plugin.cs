using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TORBEVIK;

[BepInPlugin(GUID, "TORBEVIK", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    private const string GUID = "torbevik";
    private static ManualLogSource _log;
    // actor numbers of the players who were in the room when the level loaded, and of joiners once placed
    private static readonly HashSet<int> _party = new HashSet<int>();

    private void Awake()
    {
        _log = Logger;
        if (!Anchor.Hook(new Harmony(GUID))) _log.LogWarning("sync packets not hooked: no scout counts as silent, and standing is read from the scouts' own state");
        if (!Anchor.HookLava()) _log.LogWarning("lava bounds not found: no spot counts as lava");
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Anchor.Reset();
        _party.Clear();
        try
        {
            Player[] players = PhotonNetwork.PlayerList;
            for (int i = 0; i < players.Length; i++) _party.Add(players[i].ActorNumber);
        }
        catch (System.Exception e) { Error("reading the party", e); }
    }

    private void Update()
    {
        float now = Time.time;
        try { Anchor.TrackGround(now); }
        catch (System.Exception e) { Error("ground tracking", e); }
        if (!PhotonNetwork.IsMasterClient) return;
        List<Character> all = Character.AllCharacters;
        for (int i = 0; i < all.Count; i++)
        {
            Character c = all[i];
            try
            {
                if (c == null || c.isBot || c.IsLocal || !c.IsPlayerControlled) continue;
                // an owner who was not in the room at the level's start has joined the run under way
                if (_party.Add(c.photonView.Owner.ActorNumber)) Place(c, now);
            }
            catch (System.Exception e) { Error("placing a joiner", e); }
        }
    }

    // beside the rearmost standing scout, else the rearmost at all; one with no free spot gives way to the next
    private static void Place(Character joiner, float now)
    {
        HashSet<Character> skip = new HashSet<Character>();
        Character first = null;
        string firstHow = "";
        while (true)
        {
            string how;
            Character anchor = Anchor.Rearmost(joiner, skip, true, now, out how) ?? Anchor.Rearmost(joiner, skip, out how);
            if (anchor == null) break;
            Vector3 pos;
            if (Anchor.FindSpot(anchor, joiner, out pos)) { Warp(joiner, anchor, how, pos, false, now); return; }
            if (first == null) { first = anchor; firstHow = how; }
            skip.Add(anchor);
        }
        if (first != null) { Warp(joiner, first, firstHow, Anchor.ForcedSpot(first), true, now); return; }
        _log.LogInfo("'" + Name(joiner) + "' joined: no scout can be an anchor, so it stays where it is" + Anchor.LavaNote() + Silent(joiner, now));
    }

    private static void Warp(Character joiner, Character anchor, string how, Vector3 pos, bool forced, float now)
    {
        // the gap is measured from where the joiner came in, before the move
        string line = "'" + Name(joiner) + "' placed beside '" + Name(anchor) + "', " + how + ", "
                      + Anchor.AheadMeters(anchor, joiner).ToString("0") + " m ahead of where it joined, "
                      + (forced ? "on a forced spot above" : "on a free spot") + Anchor.LavaNote();
        if (Anchor.SpotsOverLava > 0) line += ", " + Anchor.SpotsOverLava + " spots over lava passed";
        line += Silent(joiner, now);
        joiner.photonView.RPC("WarpPlayerRPC", RpcTarget.All, pos, true);
        _log.LogInfo(line);
    }

    private static string Silent(Character joiner, float now)
    {
        string silent = Anchor.SilentPlayers(joiner, now);
        return silent.Length > 0 ? "; silent: " + silent : "";
    }

    internal static string Name(Character c)
    {
        try { return c.characterName; }
        catch { return "?"; }
    }

    internal static void Error(string what, System.Exception e)
    {
        if (_log != null) _log.LogError(what + " failed: " + e.Message);
    }
}
