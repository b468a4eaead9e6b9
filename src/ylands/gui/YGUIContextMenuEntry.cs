/*
 * Each row of the context menu shows an entry's localized name and hotkey. When disabled, the
 * row's button stops responding and the label fades to alpha 0.25. A click runs the entry and
 * closes the menu if the entry asks for that.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUIContextMenuEntry : MonoBehaviour
	{
		public Text m_DisplayName;

		public Text m_HotKeyText;

		public Image m_ExpandSign;

		private ContextMenuEntry m_Entry;

		
		public void Init(ContextMenuEntry entry, bool disabled)
		{
			this.m_DisplayName.text = entry.DisplayNameLoc;
			this.m_ExpandSign.enabled = false;
			this.m_Entry = entry;
			Button button = base.GetComponent<Button>();
			button.interactable = !disabled;
			Color color = this.m_DisplayName.color;
			color.a = ((!disabled) ? 1f : 0.25f);
			this.m_DisplayName.color = color;
			this.m_HotKeyText.text = entry.HotkeyName;
		}

		
		public void OnClick()
		{
			this.m_Entry.Process();
			if (this.m_Entry.CloseAfterProcess)
			{
				g.YCanvasGUI.CloseContextMenu();
			}
		}
	}
}
