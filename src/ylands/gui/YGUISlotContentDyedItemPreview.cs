/*
 * Shows an item tinted with a given color, as a preview in the dyeing panel. SetContent clears the
 * slot, then builds the item's slot key with color adornments. The item and name label are stored
 * only when that key is valid. RemoveContent resets the label to the localized no-item text.
 * Executing adds nothing to the base behaviour, and hovering only enlarges the slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUISlotContentDyedItemPreview : YGUISlotContent
	{
		public Text m_NameLabel;
		private Item m_Content;
		public YGUISlotContentDyedItemPreview()
		{
		}
		public void SetContent(Item item, ETextureColors color)
		{
			this.RemoveContent();
			if (item == null)
			{
				return;
			}
			SlotGoKey slotGoKey = SlotGoKey.ForItem(item);
			// An invalid key leaves m_Content null, so the hint text stays empty.
			if (slotGoKey)
			{
				// The color reaches the drawn content only through these adornments.
				slotGoKey.Adornments = new PrefabAdornments(color);
				this.AssignSanitizedContentGo(slotGoKey);
				this.m_Content = item;
				this.m_NameLabel.text = item.NameTr;
				base.ShowItemPopAnimation(true);
			}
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
			this.ToggleDragIfPossible(false);
		}
		protected override void OnExecute(int controlId)
		{
			base.OnExecute(controlId);
		}
		private void SelectCurrProduct()
		{
		}
		private YGUIDyeingPanel ColorizePanel
		{
			get
			{
				return g.YCanvasGUI.ColorizationPanel;
			}
		}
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
