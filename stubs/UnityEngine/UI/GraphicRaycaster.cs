// Stand-in for the engine (UnityEngine.UI.GraphicRaycaster): finds no UI under a pointer, as no pointer is attached.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
