// Stand-in for the engine (UnityEngine.SceneManagement.SceneManager): scenes are built in code by builders
// that the start registers under their names (in build order); loading one destroys the objects of the
// previous scene except those kept with DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal const int DontDestroyOnLoadHandle = -1;

        static readonly List<string> s_BuildOrder = new List<string>();
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly Dictionary<int, string> s_Loaded = new Dictionary<int, string> { { 1, "" }, { DontDestroyOnLoadHandle, "DontDestroyOnLoad" } };
        static readonly List<KeyValuePair<AsyncOperation, Action>> s_Pending = new List<KeyValuePair<AsyncOperation, Action>>();
        static int s_ActiveHandle = 1;
        static int s_NextHandle = 2;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        // Registers the code that builds the scene of that name; the order of registration is the build index.
        public static void RegisterScene(string sceneName, Action build)
        {
            if (!s_BuildOrder.Contains(sceneName)) s_BuildOrder.Add(sceneName);
            s_Builders[sceneName] = build;
        }

        internal static string NameOf(int handle) { string n; return s_Loaded.TryGetValue(handle, out n) ? n : ""; }
        internal static int BuildIndexOf(int handle) { return s_BuildOrder.IndexOf(NameOf(handle)); }
        internal static bool IsLoaded(int handle) { return s_Loaded.ContainsKey(handle); }

        public static int sceneCount { get { return s_Loaded.Count(p => p.Key != DontDestroyOnLoadHandle); } }
        public static int sceneCountInBuildSettings { get { return s_BuildOrder.Count; } }

        public static Scene GetActiveScene() { return new Scene(s_ActiveHandle); }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            s_ActiveHandle = scene.handle;
            return true;
        }

        public static Scene GetSceneByName(string name) { return new Scene(s_Loaded.FirstOrDefault(p => p.Value == name && p.Key > 0).Key); }
        public static Scene GetSceneByBuildIndex(int buildIndex) { return GetSceneByName(buildIndex >= 0 && buildIndex < s_BuildOrder.Count ? s_BuildOrder[buildIndex] : null); }
        public static Scene GetSceneAt(int index) { return new Scene(s_Loaded.Keys.Where(h => h > 0).OrderBy(h => h).ElementAt(index)); }

        static string NameAt(int sceneBuildIndex) { return sceneBuildIndex >= 0 && sceneBuildIndex < s_BuildOrder.Count ? s_BuildOrder[sceneBuildIndex] : null; }

        // The load happens at the start of the next frame, as the engine does.
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(NameAt(sceneBuildIndex), LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(NameAt(sceneBuildIndex), mode); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(new AsyncOperation(), () => LoadSceneNow(sceneName, mode)); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameAt(sceneBuildIndex), LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(NameAt(sceneBuildIndex), mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Queue(op, () => LoadSceneNow(sceneName, mode));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            Queue(op, () => Unload(scene.handle));
            return op;
        }

        static void Queue(AsyncOperation op, Action load)
        {
            op.progress = 0.9f;
            op.m_Complete = load;
            s_Pending.Add(new KeyValuePair<AsyncOperation, Action>(op, load));
        }

        internal static void ProcessPendingLoads()
        {
            foreach (var pending in s_Pending.ToArray())
            {
                if (!pending.Key.allowSceneActivation) continue;
                s_Pending.Remove(pending);
                pending.Key.Finish();
            }
        }

        // Loads the scene at once: unloads the others (Single), makes the scene active and runs its builder.
        public static void LoadSceneNow(string sceneName, LoadSceneMode mode)
        {
            Action build;
            if (sceneName == null || !s_Builders.TryGetValue(sceneName, out build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single)
                foreach (int handle in s_Loaded.Keys.Where(h => h > 0).ToArray()) Unload(handle);
            int newHandle = s_NextHandle++;
            s_Loaded[newHandle] = sceneName;
            int previousActive = s_ActiveHandle;
            s_ActiveHandle = newHandle;
            EngineLoop.BeginDefer();
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { EngineLoop.EndDefer(); }
            if (mode == LoadSceneMode.Additive && s_Loaded.ContainsKey(previousActive)) s_ActiveHandle = previousActive;
            Time.LevelLoaded();
            Scene scene = new Scene(newHandle);
            if (sceneLoaded != null) sceneLoaded(scene, mode);
            foreach (GameObject go in EngineLoop.AllGameObjects())
                go.SendMessage("OnLevelWasLoaded", scene.buildIndex, SendMessageOptions.DontRequireReceiver);
        }

        static void Unload(int handle)
        {
            Scene scene = new Scene(handle);
            foreach (GameObject root in scene.GetRootGameObjects()) EngineLoop.DestroyNow(root);
            s_Loaded.Remove(handle);
            if (sceneUnloaded != null) sceneUnloaded(scene);
        }
    }
}
