/*
 * A group element that exposes its header GameObject through the Header property.
 */
using UnityEngine;

namespace ylands.gui
{
	public class YGUIGLPanelElementGroup : YGUIGLPanelElement 
	{
        public GameObject m_Header;

        public YGUIGLPanelElementGroup() { }


        public GameObject Header { get { return m_Header; } }
    }
}
