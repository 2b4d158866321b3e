// Stand-in for the game's Zorro.Core library: a behaviour that is the one instance of its type.
using UnityEngine;

namespace Zorro.Core;

public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    public static T Instance { get; private set; }

    protected virtual void Awake() => Instance = (T)this;

    protected virtual void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
