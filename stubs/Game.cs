// Stand-in for the game's own types that the plug-in reads: scouts and their sync packets, the map
// and its campfires, the fog, the lava and the gloom. Plain state that the host sets; a warp moves
// the body.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

public class Character : MonoBehaviourPun
{
    public static List<Character> AllCharacters = new List<Character>();
    public CharacterData data = new CharacterData();
    public bool isBot;
    public bool IsLocal;
    public bool IsPlayerControlled;
    public PlayerGhost Ghost;
    public bool warping;

    public string characterName => photonView.Owner.NickName;
    public Vector3 Center => transform.position;
    public Vector3 Head => transform.position + Vector3.up * 0.6f;

    private void Awake() => AllCharacters.Add(this);
    private void OnDestroy() => AllCharacters.Remove(this);

    [PunRPC]
    public void WarpPlayerRPC(Vector3 position, bool poof) => transform.position = position;
}

public class CharacterData
{
    public bool dead, passedOut, fullyPassedOut, isCarried, isClimbing, isRopeClimbing, isVineClimbing, isGrounded;
    public float sinceGrounded;
}

public class CharacterSyncData
{
    public bool isGrounded;
}

public class CharacterSyncer : MonoBehaviourPun
{
    // a packet from the scout's owner; kept out of line so a patch on it takes
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDataReceived(CharacterSyncData data) => GetComponent<Character>().data.isGrounded = data.isGrounded;
}

public class PlayerGhost : MonoBehaviour { }

public class Campfire : MonoBehaviour { }

public enum Segment { Beach, Tropics, Alpine, Caldera, TheAlpsKiln, TheKiln, Peak }

public class MapHandler : Singleton<MapHandler>
{
    public Segment currentSegment;
    public GameObject[] campfireRoots = new GameObject[0];

    public Segment GetCurrentSegment() => currentSegment;

    public static GameObject GetCampfireRoot(int segment) => segment < Instance.campfireRoots.Length ? Instance.campfireRoots[segment] : null;
}

public class OrbFogHandler : Singleton<OrbFogHandler>
{
    public bool isMoving;
    public float speed;
}

public class FogSphere : MonoBehaviour
{
    public float ENABLE;
    public Vector3 fogPoint;
    public float currentSize;
}

public class Lava : MonoBehaviour
{
    public bool isKiln;

    // the pool spans the box on its object
    private bool OutsideBounds(Vector3 pos)
    {
        BoxCollider box = GetComponent<BoxCollider>();
        Vector3 c = transform.position + box.center;
        return Mathf.Abs(pos.x - c.x) > box.size.x / 2f || Mathf.Abs(pos.z - c.z) > box.size.z / 2f;
    }
}

public class LavaRising : MonoBehaviour
{
    public enum RisingFieldType { Lava, Gloom }

    public static List<LavaRising> ALL_LAVA = new List<LavaRising>();
    public Segment requiredSegment;
    public RisingFieldType risingFieldType;
    public bool started, ended;
    public Transform lava, topTransform;
    public float travelTime, timeTraveled;

    private void Awake() => ALL_LAVA.Add(this);
    private void OnDestroy() => ALL_LAVA.Remove(this);
}

public static class LoadingScreenHandler
{
    public static bool loading;
}

public static class Ascents
{
    public static bool fogEnabled = true;
}

public static class CharacterStats
{
    // one unit of the stand-in's world is a meter
    public static float unitsToMeters = 1f;
}

public static class HelperFunctions
{
    public static LayerMask AllPhysicalExceptCharacter;
}
