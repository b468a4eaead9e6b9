// Stand-in for the engine (UnityEngine.MeshRenderer): the renderer of a MeshFilter's mesh.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
