// Stand-in for the engine (UnityEngine.CanvasRenderer): the alpha a UI element is drawn with; nothing is drawn.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        float m_Alpha = 1f;

        public void SetAlpha(float alpha) { m_Alpha = alpha; }
    }
}
