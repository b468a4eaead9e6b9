// Stand-in for the engine (UnityEngine.Joint): a link to another body; nothing is simulated.
namespace UnityEngine
{
    public class Joint : Component
    {
    }
}
