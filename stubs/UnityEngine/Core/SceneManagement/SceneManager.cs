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
        const int InitialHandle = 1;

        static readonly List<string> s_BuildOrder = new List<string>();
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly Dictionary<int, string> s_Loaded = new Dictionary<int, string> { { InitialHandle, "" }, { DontDestroyOnLoadHandle, "DontDestroyOnLoad" } };
        static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();
        static int s_ActiveHandle = InitialHandle;
        static int s_NextHandle = 2;

        // Registers the code that builds the scene of that name; the order of registration is the build index.
        public static void RegisterScene(string sceneName, Action build)
        {
            if (!s_BuildOrder.Contains(sceneName)) s_BuildOrder.Add(sceneName);
            s_Builders[sceneName] = build;
        }

        internal static string NameOf(int handle) { string n; return s_Loaded.TryGetValue(handle, out n) ? n : ""; }
        internal static int BuildIndexOf(int handle) { return s_BuildOrder.IndexOf(NameOf(handle)); }

        public static Scene GetActiveScene() { return new Scene(s_ActiveHandle); }

        // The load happens at the start of the next frame, as the engine does.
        public static void LoadScene(string sceneName) { LoadSceneAsync(sceneName); }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { progress = 0.9f };
            op.m_Complete = () => LoadSceneNow(sceneName);
            s_Pending.Add(op);
            return op;
        }

        internal static void ProcessPendingLoads()
        {
            foreach (AsyncOperation op in s_Pending.ToArray())
            {
                if (!op.allowSceneActivation) continue;
                s_Pending.Remove(op);
                op.Finish();
            }
        }

        // Loads the scene at once: destroys the objects of the loaded scenes (but those kept with
        // DontDestroyOnLoad), makes the new scene active and runs its builder.
        public static void LoadSceneNow(string sceneName)
        {
            Action build;
            if (sceneName == null || !s_Builders.TryGetValue(sceneName, out build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            int newHandle = s_NextHandle++;
            foreach (int handle in s_Loaded.Keys.Where(h => h > 0).ToArray())
            {
                // Objects made before the first load (by the BeforeSceneLoad hooks) go into the first scene.
                foreach (GameObject root in new Scene(handle).GetRootGameObjects())
                    if (handle == InitialHandle) root.SetSceneRecursive(newHandle);
                    else EngineLoop.DestroyNow(root);
                s_Loaded.Remove(handle);
            }
            EngineLoop.DropDestroyed();
            s_ActiveHandle = newHandle;
            s_Loaded[s_ActiveHandle] = sceneName;
            EngineLoop.BeginDefer();
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { EngineLoop.EndDefer(); }
            Time.LevelLoaded();
            int buildIndex = BuildIndexOf(s_ActiveHandle);
            foreach (GameObject go in EngineLoop.AllGameObjects())
                go.SendMessage("OnLevelWasLoaded", buildIndex, SendMessageOptions.DontRequireReceiver);
        }
    }
}
