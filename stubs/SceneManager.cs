// Stand-in for Unity's scene loading: a load drops the old scene's objects, but those kept with
// Object.DontDestroyOnLoad, then tells the listeners.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement;

public struct Scene
{
    public string name;
}

public enum LoadSceneMode { Single, Additive }

public static class SceneManager
{
    public static event System.Action<Scene, LoadSceneMode> sceneLoaded;

    public static void LoadScene(string sceneName)
    {
        foreach (GameObject g in new List<GameObject>(GameObject.Live))
            if (g.transform.parent == null && !g.Kept) Object.Destroy(g);
        sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
    }
}
