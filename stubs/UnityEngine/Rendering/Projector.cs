// Stand-in for the engine (UnityEngine.Projector): keeps its projection settings; projects nothing.
namespace UnityEngine
{
    public sealed class Projector : Behaviour
    {
        public Material material { get; set; }
        public float nearClipPlane { get; set; } = 0.1f;
        public float farClipPlane { get; set; } = 100f;
        public float fieldOfView { get; set; } = 60f;
        public int ignoreLayers { get; set; }
    }
}
