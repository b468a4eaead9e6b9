// Stand-in for the engine (UnityEngine.SpriteRenderer): keeps its sprite and tint.
namespace UnityEngine
{
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
