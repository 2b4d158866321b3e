// Stand-in for Photon PUN 2: the room as this client sees it, and views whose RPCs run the named
// [PunRPC] method on their own object; there is no network in between.
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun;

public static class PhotonNetwork
{
    public static bool IsMasterClient { get; set; }
    public static Player[] PlayerList { get; set; } = new Player[0];
}

public enum RpcTarget { All }

[System.AttributeUsage(System.AttributeTargets.Method)]
public class PunRPC : System.Attribute { }

public class PhotonView : MonoBehaviour
{
    public int ViewID;
    public Player Owner;

    public void RPC(string methodName, RpcTarget target, params object[] parameters)
    {
        foreach (Component c in gameObject.Components)
        {
            MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null && m.IsDefined(typeof(PunRPC), true)) m.Invoke(c, parameters);
        }
    }
}

public class MonoBehaviourPun : MonoBehaviour
{
    public PhotonView photonView => GetComponent<PhotonView>();
}
