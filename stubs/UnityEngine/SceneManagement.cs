// Stand-in for UnityEngine.SceneManagement: scenes are built by the host's StandIn.SceneBuilder.

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly string m_Name;
        internal Scene(string name) { m_Name = name ?? ""; }
        public string name => m_Name ?? "";
        public bool isLoaded => StandIn.loadedScenes.Contains(name);
    }

    /// <summary>LoadScene asked during a frame takes effect at that frame's end (Unity loads it on the next frame); asked
    /// by the host between frames, at once. LoadSceneAsync completes at the end of the current (or next) frame.</summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(StandIn.activeScene);
        public static Scene GetSceneByName(string name) => new Scene(StandIn.loadedScenes.Contains(name) ? name : null);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => StandIn.RequestSceneLoad(sceneName, mode, null);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation { done = false };
            StandIn.RequestSceneLoad(sceneName, mode, op);
            return op;
        }
    }
}
