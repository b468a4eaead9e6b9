// Stand-in for the engine (UnityEngine.SceneManagement.Scene): a loaded scene, built in code by its builder.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        public int handle { get { return m_Handle; } }
        public string name { get { return SceneManager.NameOf(m_Handle); } }
        public string path { get { return name; } }
        public int buildIndex { get { return SceneManager.BuildIndexOf(m_Handle); } }
        public bool isLoaded { get { return SceneManager.IsLoaded(m_Handle); } }
        public int rootCount { get { return GetRootGameObjects().Length; } }

        public bool IsValid() { return m_Handle != 0; }

        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return EngineLoop.AllGameObjects().Where(go => go.m_SceneHandle == h && go.transform.parent == null).ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }
        public override bool Equals(object other) { return other is Scene && ((Scene)other).m_Handle == m_Handle; }
        public override int GetHashCode() { return m_Handle; }
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }
}
