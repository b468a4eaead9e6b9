/*
 * A divider element that adds nothing to its base panel element.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class YGUIGLPanelElementDivider : YGUIGLPanelElement
    {
        public YGUIGLPanelElementDivider() { }
    }
}
