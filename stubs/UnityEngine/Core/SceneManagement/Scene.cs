// Stand-in for the engine (UnityEngine.SceneManagement.Scene): a loaded scene, built in code by its builder.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly int handle;

        internal Scene(int handle) { this.handle = handle; }

        public string name { get { return SceneManager.NameOf(handle); } }
        public int buildIndex { get { return SceneManager.BuildIndexOf(handle); } }

        internal GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return EngineLoop.AllGameObjects().Where(go => go.m_SceneHandle == h && go.transform.parent == null).ToArray();
        }
    }
}
