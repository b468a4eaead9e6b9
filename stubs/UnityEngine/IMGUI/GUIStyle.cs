// Stand-in for the engine (UnityEngine.GUIStyle / GUISkin): how IMGUI text would look; kept, not drawn.
namespace UnityEngine
{
    public class GUIStyle
    {
        public GUIStyle() { }

        /// <summary>
        /// A null style throws here; Unity logs an error and copies its error style instead.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
        }

        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
    }
}
