// Stand-in for the engine (UnityEngine.UI.Graphic): a drawable UI element keeping its colour and material; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        float m_AlphaFactor = 1f;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual Material material { get; set; }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        public Canvas canvas
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null)
                        return c;
                }
                return null;
            }
        }

        // The alpha a cross fade has reached: there is no renderer, so the fade ends at once.
        public float crossFadeAlpha => m_AlphaFactor;

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { m_AlphaFactor = alpha; }
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { }

        public virtual void SetAllDirty() { }
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }
}
