/*
 * List row that passes its index to the owning panel when clicked; the index stays -1 until Init
 * runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui {
	public class YGUIGLObjListEntry : MonoBehaviour {

		public YGUIGLobjSelPanel m_Panel;
		public int m_ListIdx = -1;

		public void Init(int idx, YGUIGLobjSelPanel panel) {
			m_ListIdx = idx;
			m_Panel = panel;
		}

		public void OnClick() {
			m_Panel.EntryClicked(m_ListIdx);
		}

	}
}
