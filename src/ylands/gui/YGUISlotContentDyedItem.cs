/*
 * Holds the item being dyed in the dyeing panel. SetContent accepts only dyeable items, hands the
 * item to the colorization panel and refreshes it before drawing the slot. RemoveContent resets
 * the name label to the localized no-item text and clears the panel's item the same way, so the
 * panel and this slot change together. Executing -1 on a filled slot asks the panel to remove the
 * item and hides the tooltip.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUISlotContentDyedItem : YGUISlotContent
	{
		public Text m_NameLabel;
		private Item m_Content;
		public YGUISlotContentDyedItem()
		{
		}
		/// <summary>
		/// The slot is cleared first, so a null or non-dyeable item leaves it empty.
		/// </summary>
		public void SetContent(Item item)
		{
			this.RemoveContent();
			if (item == null)
			{
				return;
			}
			if (!CmdDyeObject.IsDyeableItem(item))
			{
				Debug.Log("NOT DYEABLE");
				return;
			}
			this.ColorizePanel.ItemToColorize = item;
			this.ColorizePanel.Refresh();
			this.AssignStandardItem(item);
			this.m_Content = item;
			this.m_NameLabel.text = item.NameTr;
			base.ShowItemPopAnimation(true);
			this.ToggleDragIfPossible(true);
		}
		public override void RemoveContent()
		{
			if (this.ParentSlot)
			{
				this.ParentSlot.CountText = string.Empty;
				this.ParentSlot.OverlayEnabled = false;
			}
			base.RemoveContent();
			// m_NameLabel is written without a check, so it must be assigned.
			this.m_NameLabel.text = LanguageManager.Instance.GetTextValue("gui.dyeingPanel.noItem", false);
			this.m_Content = null;
			this.ColorizePanel.ItemToColorize = null;
			this.ColorizePanel.Refresh();
			this.ToggleDragIfPossible(false);
		}
		protected override void OnExecute(int controlId)
		{
			base.OnExecute(controlId);
			if (controlId == -1)
			{
				if (this.m_Content != null)
				{
					this.ColorizePanel.RemoveItemToDye();
					g.Tooltip.Hide();
					return;
				}
			}
		}
		private void SelectCurrProduct()
		{
		}
		/// <summary>
		/// Looked up on each access rather than stored.
		/// </summary>
		private YGUIDyeingPanel ColorizePanel
		{
			get
			{
				return g.YCanvasGUI.ColorizationPanel;
			}
		}
		public Item Content
		{
			get
			{
				return this.m_Content;
			}
		}
		/// <summary>
		/// Empty for an empty slot, otherwise the item's translated name.
		/// </summary>
		public override string ContentHintName
		{
			get
			{
				if (this.m_Content == null)
				{
					return string.Empty;
				}
				return this.m_Content.NameTr;
			}
		}
		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			this.PointerEnter();
		}
		private void PointerEnter()
		{
			if (!YGUISlotContent.s_ContentDragged)
			{
				this.SetScaleAnimated(4f);
			}
		}
		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			this.PointerLeft();
			if (CSingleton<YGUISlotPreview>.Instance != null)
			{
				CSingleton<YGUISlotPreview>.Instance.HideSlotPreview(false);
			}
			this.SetScaleAnimated(1f);
		}
		private void PointerLeft()
		{
			CSingleton<YGUIIneractionHintManager>.Instance.HintHideDelayed();
		}
	}
}
