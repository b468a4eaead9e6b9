/*
 * Holds only inspector-set data: a panel button reference, a down flag and a list identifier.
 */
namespace ylands.gui {
	using UnityEngine;

	public class YGUIScrollListControls : MonoBehaviour {

		public YGUIPanelButton m_ReturnsSelTo;
		public bool m_IsDown;
		public int m_ListIdentifier;

	}
}
