// Stand-in for the Unity engine (not available here): scenes, built from the table the player registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded => name != null;
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<string> order = new List<string>();
        private static string pending;
        private static Scene active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // Stand-in only: the player registers what each scene holds (a short list of root components).
        public static void RegisterScene(string name, Action build)
        {
            if (!scenes.ContainsKey(name)) order.Add(name);
            scenes[name] = build;
        }

        public static Scene GetActiveScene() => active;

        // As in Unity, the load happens at the end of the current frame.
        public static void LoadScene(string sceneName)
        {
            if (!scenes.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pending = sceneName;
        }

        public static void LoadScene(int sceneBuildIndex) => LoadScene(order[sceneBuildIndex]);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            var op = new SceneLoadOperation();
            Engine.Post(op.Done);
            return op;
        }

        private sealed class SceneLoadOperation : AsyncOperation
        {
            public void Done() => Complete();
        }

        // Loads the named scene now: destroys the scene's objects (not DontDestroyOnLoad ones) and builds the new one.
        public static void LoadNow(string sceneName)
        {
            pending = null;
            Engine.UnloadScene();
            active = new Scene { name = sceneName, buildIndex = order.IndexOf(sceneName) };
            Debug.Log($"[SceneManager] Load scene {sceneName}");
            scenes[sceneName]();
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void LoadPending()
        {
            if (pending != null) LoadNow(pending);
        }
    }
}
