// Stand-in for the engine (UnityEngine.UI.Mask): keeps whether the mask graphic shows.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Mask : UIBehaviour
    {
    }
}
