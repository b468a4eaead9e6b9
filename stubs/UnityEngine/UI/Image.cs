// Stand-in for the engine (UnityEngine.UI.Image): keeps its sprite and fill settings.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum OriginHorizontal { Left, Right }

        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }
        /// <summary>
        /// Unset, this gives null; the engine returns sprite instead.
        /// </summary>
        public Sprite overrideSprite { get; set; }
        public Type type { get; set; }
        public int fillOrigin { get; set; }
        public bool fillCenter { get; set; } = true;
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }
}
