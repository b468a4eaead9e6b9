/*
 * Shows a box naming the editor object under the cursor with a localized id line, and moves the
 * box beside the mouse every frame while it is active.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
    /// Info box displaying properties about the editor object under the cursor
	public class YGUIEditorFocusInfoBox : MonoBehaviour
	{
        public Text m_HeaderText;
        public Text m_ContentText;
		
		public void Show( IEditorObject editorObject )
		{
			// In character mode nothing changes, so a box that is already visible stays visible
			// with its old text.
			if (CGameModeManager.Instance.EditMode.IsCharacterMode ()) 
				return;

            gameObject.SetActive(true);
			m_HeaderText.text = editorObject.NameTr;
            m_ContentText.text = g.LangManager.GetTextValue("editor.focusInfo.id", false) + ": " + editorObject.Uid;
        }

		public void Hide()
        {
            gameObject.SetActive(false);
        }

        void LateUpdate()
        {
            var rect = gameObject.GetComponent<RectTransform>();
            var mousePos = Input.mousePosition;
            // The point is 10 pixels right of and below the cursor, with y as a negative distance
            // from the top edge: height 1080 and mouse (500, 300) give (510, -790), then (255,
            // -395) at scale factor 2.
            var screenPoint = new Vector2(mousePos.x + 10, -(Screen.height - mousePos.y) - 10);
			screenPoint /= YGUICanvas.Instance.Scaler.scaleFactor;

			rect.anchoredPosition = screenPoint;
        }
    }
}
