/*
 * Slot content for one character equipment slot, also usable as an auto-equip target. One frame
 * after enabling, the player's lock for this slot is read to show the lock symbol and make the
 * slot immutable, and the same lock refuses every request to enable dragging. The placeholder
 * image is visible while the slot is empty or its item is being dragged, and hidden while an item
 * sits in it. In play, removal goes through an unequip command; in scenario editor mode the add
 * and remove actions update the editor loadout panel for this slot type.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;

namespace ylands.gui
{
	
	public class YGUISlotContentEquip : YGUISlotContent, IAutoEquipTarget
	{
		/// <summary>
		/// Which equipment slot this content stands for; it is cast to int for the player's lock
		/// checks and passed to the unequip command and the loadout panel.
		/// </summary>
		public EquipmentSlot m_EquipmentSlotType;

		public GameObject m_SlotImage;
		public Image m_LockSymbol;

		public Item Content { get; private set; }

		private void OnEnable()
		{
			StartCoroutine(DelayedInit());
		}

		IEnumerator DelayedInit()
		{
			// The lock is read one frame after OnEnable, and again on every re-enable, so the
			// symbol follows the player's lock state at that moment.
			yield return null;

			bool lockActive = false;
			lockActive = g.Player.EquipSlotLocked((int)m_EquipmentSlotType);
			m_LockSymbol.enabled = lockActive;

			// The slot is made immutable when it is locked, matching the lock
			// flag.
			ParentSlot.ContentImmutable = lockActive;
		}

		protected override void ToggleDragIfPossible(bool canBeDragged)
		{
			// Only enabling is refused for a locked slot; disabling is always let through, so
			// clearing a locked slot still turns dragging off.
			if(canBeDragged && g.Player.EquipSlotLocked((int)m_EquipmentSlotType))
			{
				return;
			}

			// The toggle has no effect until the parent slot's drag support is initialised.
			if(m_ParentSlot.m_DragContentInit)
			{
				m_ParentSlot.m_DragContent = canBeDragged;
			}
		}
		public void SetContent(Item item)
		{
			RemoveContent();

			if(item == null)
			{
				return;
			}

			m_SlotImage.SetActive(false);

			Content = item;
			AssignStandardItem(item);

			if(ShouldShowPopAnim())
			{
				ShowItemPopAnimation();
			}

			ToggleDragIfPossible(true);
		}
		
		/// <summary>
		/// Removing or showing info for equipment needs an item in the slot; any other condition
		/// name is always allowed.
		/// </summary>
		public override bool ButtonListenerValidForEvent(string condName)
		{
			switch (condName)
			{
				case "CanRemoveEquip":
				case "CanShowItemInfo":
					if(Content == null)
					{
						return false;
					}
					break;
			}

			return true;
		}

		protected override void DropContent()
		{
			if(Content != null)
			{
				Drop(Content);
			}
		}

		public override void OnDrag(PointerEventData eventData)
		{
			base.OnDrag(eventData);
			// The placeholder is shown while the item's icon is dragged away from the slot.
			m_SlotImage.SetActive(true);
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			base.OnEndDrag(eventData);

			// After the drag ends the placeholder is hidden again only if the item is still in the
			// slot.
			if(Content != null)
			{
				m_SlotImage.SetActive(false);
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			YGUISlotContent.ContentHoveredOver = this;

			if(!YGUISlotContent.s_ContentDragged)
			{
				if(Content != null)
				{
					g.Tooltip.Show(ContentHintName, m_ParentSlot.TooltipPos, defaultHintTimeout: -1f);

					CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
				}
				SetScaleAnimated(4f);
			}
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			YGUISlotContent.ContentHoveredOver = null;
			base.OnPointerExit(eventData);
			SetScaleAnimated(1f);

			CSingleton<YGUIIneractionHintManager>.Instance.HideHint();
			// Leaving the slot also clears the recipe shown in the crafting output panel.
			g.CharPanel.CraftingOutputGUI.ClearRecipe();
		}

		public override void RemoveContent()
		{
			Content = null;
			base.RemoveContent();
			m_SlotImage.SetActive(true);
  
			ToggleDragIfPossible(false);
		}

		public override string ContentHintName
		{
			get
			{
				if(Content == null)
				{
					return string.Empty;
				}

				string szText = Content.NameTr;
				if(ItemUtils.ItemHasDurability(Content))
				{
					szText = szText + "\n" + ItemUtils.GetDurabilityDesc(Content);
				}

				szText += CPassiveSkillsTools.GetItemPassiveBoolSkillDesc(Content.Prototype);
				return szText;
			}
		}

		public void OnRemoveContentGamepad()
		{
			RemoveItem();
		}

		public void OnShowDetailsGamepad()
		{
			if(Content != null)
			{
				g.YCanvasGUI.ShowPreviewPanel(Content);
			}
		}

		void RemoveItem()
		{
			if(Content != null)
			{
				// Unequipping is sent as a command for this slot type; the slot is not cleared
				// here and nothing is sent when it is empty.
				CmdEquip.Fire_Unequip(m_EquipmentSlotType);
			}
		}

		protected override void OnExecute(int controlId)
		{
			base.OnExecute(controlId);

			if(g.IsScenarioEditorMode)
			{
				if(controlId == ActionIdAddContent)
				{
					ItemPrototype itemProto = g.EditorGUI.SelectedCatalogEntry.Prototype as ItemPrototype;

					// Only item prototypes whose equip slot matches this slot are accepted; a
					// catalog item meant for another slot is ignored.
					if(itemProto != null && itemProto.EquipSlot == m_EquipmentSlotType)
					{
						EditorCatalogEntry entry = g.EditorGUI.SelectedCatalogEntry;
						EntityVariantId euid = new EntityVariantId(entry.Prototype.GetID(), entry.Variant);
						g.EditorGUI.LoadoutPanel.AddEquipItem(euid, m_EquipmentSlotType);
					}
				}
				else if(controlId == ActionIdRemoveContent)
				{
					// An empty EntityVariantId clears this slot in the loadout, then the shown
					// item, if any, is unequipped.
					g.EditorGUI.LoadoutPanel.AddEquipItem(new EntityVariantId(), m_EquipmentSlotType);
					RemoveItem();
				}
			}
		}

		public EquipmentSlot EquipmentSlotType
		{
			get { return m_EquipmentSlotType; }
		}

	}

}
