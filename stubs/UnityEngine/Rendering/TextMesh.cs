// Stand-in for the engine (UnityEngine.TextMesh): text shown in the world; keeps its string, draws nothing.
namespace UnityEngine
{
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
    }
}
