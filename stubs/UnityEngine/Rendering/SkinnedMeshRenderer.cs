// Stand-in for the engine (UnityEngine.SkinnedMeshRenderer): keeps its mesh and bones; the mesh is not deformed.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Bounds localBounds { get; set; }

    }
}
