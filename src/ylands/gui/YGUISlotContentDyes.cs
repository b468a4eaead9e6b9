/*
 * Holds one dye in a numbered colorizer slot of the dyeing panel. m_ColorizerIdx selects the
 * panel's colorizer entry. SetContent registers the dye there through AddDye and RemoveContent
 * nulls that entry, each followed by a panel refresh. SetContent ignores a repeat of the current
 * item and any non-dye item before it clears the slot. Executing -1 on a filled slot asks the
 * panel to remove the dye and hides the tooltip.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ylands;

namespace ylands.gui
{
	public class YGUISlotContentDyes : YGUISlotContent
	{
		public Text m_NameLabel;
		private Item m_Content;
		/// <summary>
		/// Must hold a valid colorizer index before content is set or removed, because
		/// RemoveContent indexes the panel's colorizers with it.
		/// </summary>
		public int m_ColorizerIdx = -1;
		public YGUISlotContentDyes()
		{
		}
		public void SetContent(Item Item)
		{
			// Setting the same item again returns before any panel call.
			if (this.m_Content == Item)
			{
				return;
			}
			// The dye check comes before RemoveContent, so a rejected item leaves the current dye
			// in place.
			if (!CmdDyeObject.IsDyeItem(Item))
			{
				Debug.Log("NOT A DYE");
				return;
			}
			this.RemoveContent();
			if (Item == null)
			{
				return;
			}
			g.YCanvasGUI.ColorizationPanel.AddDye(Item, this.m_ColorizerIdx, false);
			g.YCanvasGUI.ColorizationPanel.Refresh();
			this.AssignStandardItem(Item);
			this.m_Content = Item;
			this.m_NameLabel.text = Item.NameTr;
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
			this.m_Content = null;
			this.m_NameLabel.text = LanguageManager.Instance.GetTextValue("gui.dyeingPanel.noItem", false);
			// Frees this slot's colorizer entry so the refresh no longer includes the dye.
			g.YCanvasGUI.ColorizationPanel.Colorizers[this.m_ColorizerIdx] = null;
			g.YCanvasGUI.ColorizationPanel.Refresh();
			this.ToggleDragIfPossible(false);
		}
		protected override void OnExecute(int controlId)
		{
			base.OnExecute(controlId);
			if (controlId == -1)
			{
				if (this.m_Content != null)
				{
					g.YCanvasGUI.ColorizationPanel.RemoveDye(this.m_Content);
					g.Tooltip.Hide();
					return;
				}
			}
		}
		private void SelectCurrProduct()
		{
		}
		public Item Content
		{
			get
			{
				return this.m_Content;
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
