/*
 * Shows one item from a container in a slot and handles clicks, hover and dropping for it.
 * SetContainer must run first, so that the container and slot id are known to the slot-change
 * messages fired from DropContent and the editor click handler. SetContent clears the slot before
 * assigning the item, size text and stack count, and RemoveContent resets those same fields.
 * OnExecute sends clicks to the editor handler when the editor container panel is current.
 * Otherwise it withdraws the item into the player's first free inventory slot.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using ylands;

namespace ylands.gui
{
	public class YGUISlotContentContainer : YGUISlotContent
	{
		/// <summary>
		/// Null while the slot is empty.
		/// </summary>
		private Item m_ContentItem;
		private ContainerModule m_Container;
		/// <summary>
		/// This slot's index in m_Container, sent with each WuContainerSlotChange.
		/// </summary>
		private int m_Id;
		public YGUISlotContentContainer()
		{
		}
		public void SetContainer(ContainerModule container, int id)
		{
			this.m_Container = container;
			this.m_Id = id;
		}
		/// <summary>
		/// A null item only clears the slot. Disabled prototypes get a magenta background, and the
		/// pop animation runs only when ShouldShowPopAnim allows it.
		/// </summary>
		public void SetContent(Item item)
		{
			this.RemoveContent();
			if (item == null)
			{
				return;
			}
			this.m_ContentItem = item;
			this.AssignStandardItem(item);
			this.ParentSlot.SizeText = ItemUtils.GetBuildingMatBlockSizeString(item.Prototype);
			this.UpdateItemCountText();
			if (item.Object.Prototype.Disabled)
			{
				this.m_SlotContentBcgImage.color = Color.magenta;
			}
			if (this.ShouldShowPopAnim())
			{
				base.ShowItemPopAnimation(true);
			}
			this.ToggleDragIfPossible(true);
		}
		/// <summary>
		/// Counts above 1 are shown, so 5 shows "5", while a single item shows nothing. Content is
		/// read without a check, so the slot must be filled.
		/// </summary>
		public void UpdateItemCountText()
		{
			if (this.Content.Count > 1)
			{
				this.m_ParentSlot.CountText = this.Content.Count.ToString();
				return;
			}
			this.m_ParentSlot.CountText = string.Empty;
		}
		/// <summary>
		/// Does not call the base RemoveContent. It clears the texts and the item itself, then
		/// calls ClearSlot.
		/// </summary>
		public override void RemoveContent()
		{
			this.m_ParentSlot.CountText = string.Empty;
			this.ParentSlot.SizeText = string.Empty;
			this.m_ContentItem = null;
			this.ClearSlot();
			this.ToggleDragIfPossible(false);
		}
		public Item Content
		{
			get
			{
				return this.m_ContentItem;
			}
		}
		/// <summary>
		/// Item name, then a durability line when the item has durability, then passive skill text
		/// when its prototype has equip passive skills.
		/// </summary>
		public override string ContentHintName
		{
			get
			{
				if (this.m_ContentItem == null)
				{
					return string.Empty;
				}
				string hintName = this.m_ContentItem.NameTr;
				if (ItemUtils.ItemHasDurability(this.m_ContentItem))
				{
					hintName = hintName + "\n" + ItemUtils.GetDurabilityDesc(this.m_ContentItem);
				}
				if (this.m_ContentItem.Prototype.OnEquipPassiveSkills.Length > 0)
				{
					hintName += CPassiveSkillsTools.GetItemPassiveBoolSkillDesc(this.m_ContentItem.Prototype);
				}
				return hintName;
			}
		}
		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			YGUISlotContent.ContentHoveredOver = this;
			if (!YGUISlotContent.s_ContentDragged)
			{
				if (this.m_ContentItem != null)
				{
					g.Tooltip.Show(this.ContentHintName, this.m_ParentSlot.TooltipPos, -1f, true, 0f, false);
					if (CSingleton<YGUIIneractionHintManager>.Instance != null)
					{
						CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
					}
				}
				this.SetScaleAnimated(4f);
			}
		}
		protected override void DropContent()
		{
			if (this.m_ContentItem != null)
			{
				// In scenario editor mode the item's count is zeroed and a null slot change is
				// broadcast, instead of a regular drop.
				if (ylands.g.IsScenarioEditorMode)
				{
					this.m_ContentItem.Count = 0;
					WuContainerSlotChange.Fire(this.m_Container, this.m_Id, null);
					this.RemoveContent();
					return;
				}
				base.Drop(this.m_ContentItem);
			}
		}
		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			YGUISlotContent.ContentHoveredOver = null;
			if (CSingleton<YGUIIneractionHintManager>.Instance != null)
			{
				CSingleton<YGUIIneractionHintManager>.Instance.HideHint();
			}
			this.SetScaleAnimated(1f);
		}
		public override bool ButtonListenerValidForEvent(string condName)
		{
			if (condName == "CanTake" && this.m_ContentItem == null)
			{
				return false;
			}
			return true;
		}
		protected override void OnExecute(int controlId)
		{
			base.OnExecute(controlId);
			// Clicks in the editor container panel take their own path, even on an empty slot.
			if (g.EditorGUI != null && g.PanelManager.Current == g.EditorGUI.ContainerPanel)
			{
				this.ProcessEditorContainerPanelClick(controlId);
				return;
			}
			if (this.m_ContentItem == null)
			{
				return;
			}
			// Both -2 and -1 withdraw the item into the player's first free inventory slot; a full
			// inventory (negative index) skips the withdraw. The tooltip is hidden for any control
			// id on a filled slot.
			if (controlId == -2 || controlId == -1)
			{
				int firstEmptySlot = ylands.g.Player.Inventory.FirstEmptySlot;
				if (firstEmptySlot >= 0)
				{
					CmdContainerWithdraw.Fire(g.CharPanel.ActiveContainer, this.m_ContentItem, firstEmptySlot);
				}
			}
			g.Tooltip.Hide();
		}
		private void ProcessEditorContainerPanelClick(int controlId)
		{
			if (controlId == -1)
			{
				// With -1 in the editor, the slot content is replaced by a new instance of the
				// selected catalog prototype. The instance is added to the world, and a count
				// panel opens ranging from 1 to the prototype's max stack.
				EditorCatalogEntry selectedCatalogEntry = g.EditorGUI.SelectedCatalogEntry;
				if (selectedCatalogEntry.Prototype != null)
				{
					this.RemoveContent();
					ItemPrototype itemPrototype = selectedCatalogEntry.Prototype as ItemPrototype;
					Item item = ItemUtils.CreateItemInstance(selectedCatalogEntry, 1);
					item.Entity.AddToWorld(ylands.g.World, null);
					g.YCanvasGUI.ItemCountPanel.Init(1, itemPrototype.MaxStackCount, itemPrototype.MaxStackCount, item, delegate(Item itemx, int val)
					{
						// Runs when the count is confirmed. A positive value sets the stack size,
						// otherwise the instance keeps its count of 1. The change is then
						// broadcast and shown.
						if (val > 0)
						{
							item.SetCount(val, ItemCountChangeCause.Unspecified);
						}
						WuContainerSlotChange.Fire(m_Container, m_Id, item);
						SetContent(item);
					}, false, 1, true);
					return;
				}
			}
			else if (controlId == -2)
			{
				// With -2 in the editor, the item's count is zeroed, the slot is emptied and null
				// content is broadcast.
				if (this.m_ContentItem != null)
				{
					this.m_ContentItem.Count = 0;
				}
				this.RemoveContent();
				WuContainerSlotChange.Fire(this.m_Container, this.m_Id, null);
				return;
			}
			else if (controlId == -3 && this.m_ContentItem != null)
			{
				// -3 opens the game logic panel of the item's entity.
				YGUIGameLogicObjPanelsManager.ShowPanel(this.m_ContentItem.Entity, true);
			}
		}
	}
}
