// Stand-in for the engine (UnityEngine.Font / FontStyle): a font by name; no glyphs are rasterised.
namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        public int fontSize { get; set; }
    }
}
