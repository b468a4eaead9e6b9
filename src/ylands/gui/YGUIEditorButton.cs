/*
 * Drives an editor button that can cycle through states with one sprite per state and send a
 * message named for the current state to a listener object. It can also open a dropdown or a menu
 * list, and can act as a toggle. A click runs these steps in a fixed order: advance the state,
 * send the event, open the dropdown, show the menu list, then toggle. Toggling on switches off the
 * other buttons, either every YGUIEditorButton under the same parent or an explicit list, so they
 * act as a radio group. Background colours follow the toggled state unless m_KeepColors is set,
 * and hovering shows a tooltip.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUIEditorButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IEventSystemHandler
	{
		public int m_NumberOfStates;

		public Sprite[] m_StateImages;

		public GameObject m_EventsListener;

		public string[] m_EventNames;

		public bool m_IsToggle;

		public bool m_StartsToggled;

		public bool m_SameLevelSiblings = true;

		public YGUIEditorButton[] m_SiblingButtons;

		public bool m_ClickDetoggles;

		public Dropdown m_OpensDropDown;

		public GameObject m_ShowMenuList;

		public GameObject m_MenuListBlockerButt;

		public bool m_KeepColors;

		public string m_TooltipID;

		public string m_TooltipIDDirect;

		public static YGUIEditorButton EventInstigator;

		private Image m_ImageToChange;

		private int m_CurrentStateIdx;

		private Button m_Button;

		private bool m_IsToggled;

		private bool m_Interactable = true;

		private CanvasGroup m_CanvasGroup;

		private Color c_BcgColorToggled = new Color(0.72156864f, 0.5019608f, 0.22745098f);

		private Color c_BcgColorNormal = new Color(0.17254902f, 0.19215687f, 0.19607843f);

		private Color c_BcgColorHighligted = new Color(0.72156864f, 0.5019608f, 0.22745098f);

		private Color c_BcgColorPressed = new Color(0.72156864f, 0.5019608f, 0.22745098f);

		private Color c_BcgColorDisabled = new Color(0.29411766f, 0.3137255f, 0.3254902f, 0f);

		private Color c_SymbolColor = new Color(0.77254903f, 0.7882353f, 0.8f);

		
		private void Awake()
		{
			this.m_Button = base.GetComponent<Button>();
			this.m_Button.onClick.AddListener(delegate()
			{
				this.OnButtonClicked();
			});
			Transform imageTransform = base.transform.FindChild("Image");
			if (imageTransform)
			{
				this.m_ImageToChange = imageTransform.GetComponent<Image>();
			}
			if (this.m_ImageToChange)
			{
				this.m_ImageToChange.color = this.c_SymbolColor;
			}
			this.RefreshButtonSymbol();
			this.RefreshItemBcgColor();
			if (this.m_IsToggle && this.m_StartsToggled)
			{
				this.ToggleButton(true);
			}
		}

		
		private void RefreshButtonSymbol()
		{
			// The sprite is swapped only when the index is inside m_StateImages. Otherwise the
			// current sprite stays.
			if (this.m_ImageToChange && this.m_StateImages.Length > 0 && this.m_CurrentStateIdx < this.m_StateImages.Length)
			{
				this.m_ImageToChange.sprite = this.m_StateImages[this.m_CurrentStateIdx];
			}
		}

		
		public void SetState(int stateIdx)
		{
			this.m_CurrentStateIdx = stateIdx;
			if (this.m_NumberOfStates > 0)
			{
				// Wraps the index into 0 to m_NumberOfStates-1. With 3 states, index 3 becomes 0
				// and index 4 becomes 1. With m_NumberOfStates at 0, no wrapping happens.
				this.m_CurrentStateIdx = this.m_CurrentStateIdx++ % this.m_NumberOfStates;
			}
			this.RefreshButtonSymbol();
		}

		
		public void OnButtonClicked()
		{
			// The state moves on before RunEvent runs, so the event name is picked for the new
			// state. With 2 states, a button at state 1 moves to state 0.
			this.SetState(this.m_CurrentStateIdx += 1);
			this.RunEvent();
			this.OpenDropDown();
			this.ShowMenuList();
			this.Toggle();
		}

		
		private void Toggle()
		{
			if (this.m_IsToggle)
			{
				// With m_ClickDetoggles, a click on a toggled button turns it off. Without it,
				// every click leaves the button toggled on.
				if (this.m_ClickDetoggles && this.m_IsToggled)
				{
					this.ToggleButton(false);
				}
				else
				{
					this.ToggleButton(true);
				}
			}
		}

		
		private void ShowMenuList()
		{
			if (this.m_ShowMenuList)
			{
				g.EditorGUI.MenuBar.OpenMenuList(this.m_ShowMenuList, this);
			}
		}

		
		public void HideMenuList()
		{
			YGUIEditor.MenuListOpen = false;
			if (this.m_ShowMenuList)
			{
				this.m_ShowMenuList.SetActive(false);
			}
		}

		
		private void OpenDropDown()
		{
			if (this.m_OpensDropDown != null)
			{
				this.m_OpensDropDown.gameObject.SetActive(true);
				this.m_OpensDropDown.Show();
			}
		}

		
		private void RefreshItemBcgColor()
		{
			if (this.m_KeepColors)
			{
				return;
			}
			if (this.m_Button == null)
			{
				this.m_Button = base.GetComponent<Button>();
			}
			ColorBlock colors = this.m_Button.colors;
			colors.normalColor = ((!this.m_IsToggled) ? this.c_BcgColorNormal : this.c_BcgColorToggled);
			colors.pressedColor = this.c_BcgColorPressed;
			colors.disabledColor = this.c_BcgColorDisabled;
			colors.highlightedColor = this.c_BcgColorHighligted;
			this.m_Button.colors = colors;
		}

		
		private void ReleaseSiblings()
		{
			if (this.m_SameLevelSiblings)
			{
				// Enumerating a Transform yields its child transforms, so this visits every
				// sibling, including this one, which is skipped.
				foreach (object obj in base.transform.parent)
				{
					Transform child = (Transform)obj;
					YGUIEditorButton sibling = child.gameObject.GetComponent<YGUIEditorButton>();
					if (sibling != null)
					{
						if (sibling != this)
						{
							sibling.ToggleButton(false);
						}
					}
				}
				return;
			}
			foreach (YGUIEditorButton siblingButton in this.m_SiblingButtons)
			{
				siblingButton.ToggleButton(false);
			}
		}

		
		public void ToggleButton(bool toggle)
		{
			if (!this.m_IsToggle)
			{
				return;
			}
			// A non-interactable button can still be toggled off but never toggled on.
			if (toggle && !this.m_Interactable)
			{
				return;
			}
			this.m_IsToggled = toggle;
			this.RefreshItemBcgColor();
			// Only toggling on releases the siblings. Toggling off leaves the others alone.
			if (toggle)
			{
				this.ReleaseSiblings();
			}
		}

		
		private void RunEvent()
		{
			if (this.m_Interactable && this.m_EventsListener != null && this.m_EventNames.Length > 0)
			{
				string eventName = string.Empty;
				// When the state index is past the list of event names, the first name is used.
				// For example, one name and state 2 sends m_EventNames[0].
				if (this.m_CurrentStateIdx < this.m_EventNames.Length)
				{
					eventName = this.m_EventNames[this.m_CurrentStateIdx];
				}
				else
				{
					eventName = this.m_EventNames[0];
				}
				if (!string.IsNullOrEmpty(eventName))
				{
					// The sender is stored statically so that receivers of the broadcast can tell
					// which button fired.
					YGUIEditorButton.EventInstigator = this;
					// BroadcastMessage calls the method with this name on the listener and on its
					// children, passing the state index.
					this.m_EventsListener.BroadcastMessage(eventName, this.m_CurrentStateIdx);
				}
			}
		}

		
		public void OnPointerEnter(PointerEventData eventData)
		{
			if (!string.IsNullOrEmpty(this.m_TooltipIDDirect))
			{
				// The direct tooltip ID takes priority over m_TooltipID.
				g.Tooltip.ShowID(this.m_TooltipIDDirect, base.transform.position, 0f, false, 0f, false);
			}
			else if (!string.IsNullOrEmpty(this.m_TooltipID))
			{
				g.Tooltip.ShowID(this.m_TooltipID, base.transform.position, 0f, false, 0f, false);
			}
		}

		
		public void OnPointerExit(PointerEventData eventData)
		{
			if (!string.IsNullOrEmpty(this.m_TooltipID) || !string.IsNullOrEmpty(this.m_TooltipIDDirect))
			{
				g.Tooltip.Hide();
			}
		}

		
		public Button EditorButton
		{
			get
			{
				return this.m_Button;
			}
		}

		
		public bool IsToggled
		{
			get
			{
				return this.m_IsToggled;
			}
		}

		
		public bool IsInteractable
		{
			get
			{
				return this.m_Interactable;
			}
			set
			{
				if (this.m_Interactable == value)
				{
					return;
				}
				this.m_Interactable = value;
				if (this.m_CanvasGroup == null)
				{
					// The CanvasGroup is added the first time interactability changes and reused
					// after that.
					this.m_CanvasGroup = base.gameObject.AddComponent<CanvasGroup>();
				}
				this.m_CanvasGroup.alpha = ((!this.m_Interactable) ? 0.35f : 1f);
				if (this.EditorButton)
				{
					this.EditorButton.interactable = this.m_Interactable;
				}
			}
		}

		
		public string HintTextDirect
		{
			get
			{
				return this.m_TooltipIDDirect;
			}
			set
			{
				this.m_TooltipIDDirect = value;
			}
		}
	}
}
