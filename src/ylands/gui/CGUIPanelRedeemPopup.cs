/*
 * Shows a single redeemed item. Init stores its descriptor and must be called before the panel
 * opens. Opening writes the item's name and puts the item into the slot. The pop animation then
 * starts 0.1 s later via Invoke. OnDone empties the slot and goes back.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands;
using UnityEngine.EventSystems;

namespace ylands.gui
{
	public class CGUIPanelRedeemPopup : CGUIPanel
	{
		private IAccountPropertyDescriptor m_Item;
		public Text m_ItemName;
		public YGUISlotContentRedeemEntry m_SlotContent;

		protected override void OnInit()
		{
			base.OnInit();
		}

		protected override void OnOpenOrClose(bool open)
		{
			base.OnOpenOrClose(open);
			if (open)
			{
				ShowItemName();
				ShowItemPreview();
			}
		}

		public void Init(IAccountPropertyDescriptor newItem)
		{
			m_Item = newItem;
		}

		private void ShowItemPreview()
		{
			m_SlotContent.SetContent(m_Item);
			Invoke("_ShowPopAnim", 0.1f);
		}

		private void _ShowPopAnim()
		{
			m_SlotContent.ShowItemPopAnimation(true);
		}

		private void ShowItemName()
		{
			// A null item leaves the name blank instead of throwing.
			if (m_Item != null)
			{
				m_ItemName.text = m_Item.GetLocalizedName();
			}
			else
			{
				m_ItemName.text = string.Empty;
			}
		}

		public void OnDone()
		{
			m_SlotContent.RemoveContent();
			g.PanelManager.GoBackInPanelSuccession();
		}
	}
}
