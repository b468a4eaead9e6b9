// Stand-in for the engine (UnityEngine.UI.Text): keeps its string and font settings; sizes are estimated from the characters.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        string m_Text = string.Empty;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public float lineSpacing { get; set; } = 1f;

        // No font is rasterised: a character is taken as half the font size wide and a line as the font size high.
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in m_Text.Split('\n'))
                    longest = Mathf.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }

        public float preferredHeight => m_Text.Split('\n').Length * fontSize * lineSpacing;

        public TextGenerator cachedTextGenerator => new TextGenerator(LineCount());

        // Lines of the text as laid out in the element's width, at the estimated character width.
        int LineCount()
        {
            float width = rectTransform != null ? rectTransform.rect.width : 0f;
            int perLine = width > 0f ? Mathf.Max(1, (int)(width / (fontSize * 0.5f))) : int.MaxValue;
            int lines = 0;
            foreach (var line in m_Text.Split('\n'))
                lines += Mathf.Max(1, (line.Length + perLine - 1) / perLine);
            return lines;
        }
    }
}
