// Stand-in for UnityEngine.SceneManagement: scenes are built by the host's StandIn.SceneBuilder.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly string m_Name;
        internal Scene(string name) { m_Name = name ?? ""; }
        public string name => m_Name ?? "";
        public bool isLoaded => StandIn.loadedScenes.Contains(name);
        public bool IsValid() => !string.IsNullOrEmpty(m_Name);
        public override string ToString() => name;
    }

    /// <summary>LoadScene asked during a frame takes effect at that frame's end (Unity loads it on the next frame); asked
    /// by the host between frames, at once. LoadSceneAsync completes at the end of the current (or next) frame.</summary>
    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        internal static void RaiseLoaded(Scene s, LoadSceneMode m) => sceneLoaded?.Invoke(s, m);

        public static int sceneCount => StandIn.loadedScenes.Count;
        public static Scene GetActiveScene() => new Scene(StandIn.activeScene);
        public static Scene GetSceneByName(string name) => new Scene(StandIn.loadedScenes.Contains(name) ? name : null);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            StandIn.activeScene = scene.name;
            return true;
        }
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => StandIn.RequestSceneLoad(sceneName, mode, null);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex));
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation { done = false };
            StandIn.RequestSceneLoad(sceneName, mode, op);
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation UnloadSceneAsync(string sceneName) { StandIn.UnloadScene(sceneName); return new AsyncOperation(); }
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);
        [System.Obsolete] public static bool UnloadScene(string sceneName) { StandIn.UnloadScene(sceneName); return true; }
        static string NameOf(int index) => index >= 0 && index < StandIn.BuildScenes.Count ? StandIn.BuildScenes[index] : "Scene" + index;
    }
}
