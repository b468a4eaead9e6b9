// Stand-in for the engine (UnityEngine.StaticBatchingUtility): batching only speeds up drawing, and nothing is drawn.
namespace UnityEngine
{
    public sealed class StaticBatchingUtility
    {
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }
}
