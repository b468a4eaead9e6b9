/*
 * Shows one element of an array field. Its header buttons pass move, clone and remove requests to
 * the owning array element, which edits the array and refreshes the panel. SetupEntryControls
 * shows only the buttons that fit the row's position. Minimize and maximize flip m_IsMinimized,
 * store the open state in the editor's GUI memory keyed by the field info, and refresh the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;


namespace ylands.gui {
	public class YGUIGLPanelElementArraySingleEntry : YGUIGLPanelElement {

		public GameObject m_Header;
		public Button m_MoveUpButton;
		public Button m_MoveDownButton;
		public Button m_RemoveButton;
		public Button m_CloneButton;

		public Button m_MaximizeButton;
		public Button m_MinimizeButton;

		public Image m_HeaderImage;
		public Sprite m_EventBackgroundSprite;

		public GameObject Header {
			get {
				return m_Header;
			}
		}

		public void SetupEntryControls(int arrayIdx, int arrayLength) {
			// With one element both move buttons are hidden; with length 3, index 0 shows only
			// down and index 2 shows only up.
			m_MoveUpButton.gameObject.SetActive(arrayLength > 1 && arrayIdx > 0);
			m_MoveDownButton.gameObject.SetActive(arrayLength > 1 && arrayIdx < arrayLength - 1);
			// Remove and clone are shown whenever the array has at least one element.
			m_RemoveButton.gameObject.SetActive(arrayLength > 0);
			m_CloneButton.gameObject.SetActive(arrayLength > 0);

			RefreshMinMaxButtons();
		}

		public void SetEventHeaderColor() {
			m_HeaderImage.color = new Color(16 / 255f, 36 / 255f, 46 / 255f);
			Image backImage = gameObject.GetComponent<Image>();
			backImage.sprite = m_EventBackgroundSprite;
			backImage.color = new Color(94 / 255f, 105 / 255f, 76 / 255f, 0.15f);
			backImage.fillCenter = true;
		}

		public void OnCloneEntry() {
			// Requests are dropped when the row has no owning array element.
			if (ParentArrayElement != null) {
				ParentArrayElement.OnCloneEntry(this);
			}
		}

		public void OnMoveEntryUp() {
			if (ParentArrayElement != null) {
				ParentArrayElement.OnMoveEntryUp(this);
			}
		}

		public void OnMoveEntryDown() {
			if (ParentArrayElement != null) {
				ParentArrayElement.OnMoveEntryDown(this);
			}
		}

		public void OnMoveEntryRemove() {
			if (ParentArrayElement != null) {
				ParentArrayElement.OnMoveEntryRemove(this);
			}
		}

		void RefreshMinMaxButtons() {
			if (m_MaximizeButton != null) {
				m_MaximizeButton.gameObject.SetActive(m_IsMinimized);
			}
			if (m_MinimizeButton != null) {
				m_MinimizeButton.gameObject.SetActive(!m_IsMinimized);
			}
		}

		public void OnMinimizePressed() {
			// A press while already minimized does nothing, so GUI memory and the panel are not
			// touched again.
			if (m_IsMinimized) {
				return;
			}
			m_IsMinimized = true;
			RefreshMinMaxButtons();
			g.Editor.GUIMemory.SetOpen(FieldInfo, false);
			RefreshPanel();
		}

		public void OnMaximizePressed() {
			if (!m_IsMinimized) {
				return;
			}
			m_IsMinimized = false;
			RefreshMinMaxButtons();
			g.Editor.GUIMemory.SetOpen(FieldInfo, true);
			RefreshPanel();
		}

		/// <summary>
		/// Flips the state in every case and, unlike the button handlers, leaves the min/max
		/// buttons as they are.
		/// </summary>
		public void ToggleMinimizedState() {
			m_IsMinimized = !m_IsMinimized;
			g.Editor.GUIMemory.SetOpen(FieldInfo, !m_IsMinimized);
			RefreshPanel();
		}

	}
}
