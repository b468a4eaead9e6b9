// Stand-in for the engine (UnityEngine.TextGenerator): the layout of a Text, as far as its line count.
namespace UnityEngine
{
    public class TextGenerator
    {
        internal TextGenerator(int lineCount) { this.lineCount = lineCount; }

        public int lineCount { get; }
    }
}
