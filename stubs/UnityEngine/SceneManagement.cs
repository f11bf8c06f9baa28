// Stand-in for UnityEngine.SceneManagement. The project's code only imports the namespace (its scenes come
// from bundles, as prefabs); the engine scenes are not written: loading one gives an empty scene. As in
// Unity, the load takes effect at the end of the frame: a single load destroys the objects not kept by
// DontDestroyOnLoad, then sceneLoaded is raised.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene s_Active = new Scene { name = "", isLoaded = true };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return s_Active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            Pending.Add(() =>
            {
                Scene scene = new Scene { name = sceneName, isLoaded = true };
                if (mode == LoadSceneMode.Single)
                {
                    foreach (GameObject g in GameObject.s_Roots.ToArray())
                        if (!g.m_DontDestroyOnLoad) g.DestroyNow();
                    s_Active = scene;
                }
                op.Complete();
                if (sceneLoaded != null) sceneLoaded(scene, mode);
            });
            return op;
        }
    }
}
