// Stand-in for Unity's SceneManager: a scene's objects are made by the builder the host registers under its name (unknown names give an empty scene).
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public static class SceneManager
    {
        // Raised after the new scene's objects got Awake/OnEnable.
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        internal static void RaiseLoaded(Scene s, LoadSceneMode m) => sceneLoaded?.Invoke(s, m);
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);
        // Single mode destroys every object not kept by DontDestroyOnLoad; asked for during a frame, the load happens at its end.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.RequestLoad(sceneName, mode, null);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation(); Engine.RequestLoad(sceneName, mode, op); return op;
        }
    }
}
