/*
 * Slot content for the editor loadout inventory grid, showing one Item with its block size, stack
 * count and state highlights. SetContent always clears first, then fills the slot and enables
 * dragging; RemoveContent clears it and disables dragging. Hovering shows a tooltip built by
 * ContentHintName and enlarges the slot, and leaving shrinks it back. The add and remove actions
 * do not change this slot's item themselves beyond clearing it; they report the new item to the
 * editor loadout panel under this slot's index.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ylands.gui
{
	public class YGUISlotContentEditorLoadoutInventory : YGUISlotContent
	{
		Item m_ContentItem;

		public YGUISlotContentEditorLoadoutInventory()
		{
		}

		public void SetContent(Item item)
		{
			// Clearing first means a null item leaves the slot empty instead of still showing the
			// previous item.
			RemoveContent();

			if(item == null)
			{
				return;
			}

			m_ContentItem = item;
			AssignStandardItem(item);

			ParentSlot.SizeText = ItemUtils.GetBuildingMatBlockSizeString(item.Prototype);

			// The overlay is switched off here so that only the broken-item branch below can turn
			// it back on.
			m_ParentSlot.Overlay.enabled = false;
			// Single items show no number: a Count of 5 shows "5", a Count of 1 shows nothing.
			if(item.Count > 1)
			{
				m_ParentSlot.CountText = item.Count.ToString();
			}
			else
			{
				m_ParentSlot.CountText = string.Empty;
			}

			if(item.Object.Prototype.Disabled)
			{
				// Items whose prototype is disabled get a magenta background so they stand out in
				// the grid.
				m_SlotContentBcgImage.color = Color.magenta;
			}

			 // when crafting, highlight items which can be converted into upgrades instead
			if(g.CharPanel.ActiveWorkstation != null)
			{
				int prev;
				int next;
				// While a workstation is active the broken overlay is skipped even for broken
				// items; prev and next are only needed as out arguments.
				m_ParentSlot.HighlightEnabled = g.CharPanel.ActiveWorkstation.CanAddUpgrade(item.Prototype, out prev, out next);
			}
			else if(item.IsBroken)
			{
				m_ParentSlot.Overlay.enabled = true;
				m_ParentSlot.Overlay.color = g.LookAndFeel.BrokenItemOverlay;
			}

			if(ShouldShowPopAnim())
			{
				ShowItemPopAnimation();
			}

			ToggleDragIfPossible(true);
		}

		public override void RemoveContent()
		{
			m_ContentItem = null;
			ClearSlot();

			ToggleDragIfPossible(false);
		}

		public Item Content
		{
			get { return m_ContentItem; }
		}

		public int InventoryIdx
		{
			get { return this.SlotIdx; }
		}

		public override string ContentHintName
		{
			get
			{
				if(m_ContentItem == null)
				{
					return string.Empty;
				}

				string szText = m_ContentItem.NameTr;
				if(ItemUtils.ItemHasDurability(m_ContentItem))
				{
					szText = szText + "\n" + ItemUtils.GetDurabilityDesc(m_ContentItem);
				}
				// Passive text is appended only when the prototype has at least one passive skill
				// or passive attribute.
				if(m_ContentItem.Prototype.OnEquipPassiveSkills.Length > 0 || m_ContentItem.Prototype.OnEquipPassiveAttributes.Length > 0)
					szText += CPassiveSkillsTools.GetItemPassiveBoolSkillDesc(m_ContentItem.Prototype);

                if (m_ContentItem.Entity.Prototype.GetFacet<RangedWeaponFacet>() != null)
                {
                    szText += "\n" + g.LangManager.GetTextValue("weapon.hint.requiresAmmo") + " : " + m_ContentItem.Entity.Prototype.GetFacet<RangedWeaponFacet>().TranslatedAmmoName();
                }

                return szText;
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			YGUISlotContent.ContentHoveredOver = this;

			if(!YGUISlotContent.s_ContentDragged)
			{
				if(m_ContentItem != null)
				{
					// The tooltip is shown only when nothing is being dragged and the slot holds
					// an item.
					g.Tooltip.Show(ContentHintName, m_ParentSlot.TooltipPos, defaultHintTimeout: -1f);

					if(CSingleton<YGUIIneractionHintManager>.Instance != null)
					{
						CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
					}
				}
				SetScaleAnimated(4f);
			}
		}

		protected override void DropContent()
		{
			if(m_ContentItem != null)
			{
				Drop(m_ContentItem);
			}
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			YGUISlotContent.ContentHoveredOver = null;

			if(CSingleton<YGUIIneractionHintManager>.Instance != null)
			{
				CSingleton<YGUIIneractionHintManager>.Instance.HideHint();
			}

			SetScaleAnimated(1f);
		}

		protected override void OnExecute(int controlId)
		{
			base.OnExecute(controlId);

			if(controlId == ActionIdRemoveContent)
			{
				RemoveContent();
				// An empty EntityVariantId tells the loadout panel that this slot index no longer
				// holds an item.
				g.EditorGUI.LoadoutPanel.AddInventoryItem(new EntityVariantId(), SlotIdx);
				return;
			}
			else if(controlId == ActionIdAddContent)
			{
				if(controlId == ActionIdAddContent)
				{
					EditorCatalogEntry entry = g.EditorGUI.SelectedCatalogEntry;

					// A selected catalog entry whose prototype is not an ItemPrototype is ignored
					// and the slot keeps its content.
					ItemPrototype itemProto = entry.Prototype as ItemPrototype;

					if(itemProto != null)
					{
						RemoveContent();

						AssetID uid = itemProto.EntityPrototype.ID;
						// The id pairs the item's entity prototype id with the variant of the
						// selected catalog entry.
						EntityVariantId euid = new EntityVariantId(uid, entry.Variant);
						g.EditorGUI.LoadoutPanel.AddInventoryItem(euid, SlotIdx);
					}
				}
			}

			// Reached after an add or any other control id, but not after a removal, which returns
			// earlier.
			g.Tooltip.Hide();
		}
	}
}
