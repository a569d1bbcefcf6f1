// Stand-in of the Unity engine: UnityEngine.SceneManagement, the one scene that holds the root objects.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public GameObject[] GetRootGameObjects() => EngineHost.Roots.Select(t => t.gameObject).Where(g => !g._dontDestroyOnLoad).ToArray();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
    }
}
