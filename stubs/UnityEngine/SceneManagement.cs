// Stand-in for UnityEngine.SceneManagement. The project's code only imports the namespace (its scenes come
// from bundles, as prefabs); the engine scenes are not written.
namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Holds nothing, unlike Unity's Scene.
    /// </summary>
    public struct Scene
    {
    }
}
