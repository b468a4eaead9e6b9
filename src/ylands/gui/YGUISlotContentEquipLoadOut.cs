/*
 * Slot content for an equipment slot in a loadout view, holding a linked Item and a placeholder
 * image that is visible while the slot is empty. Content dragged from elsewhere and dropped here
 * is handed, with this slot, to YGUISlotContentInteractions unless the slot is immutable. Ending a
 * drag of this slot's own content returns the icon to its place, and a drop that did not land on a
 * slot is treated as a drop to the ground, which clears the slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

namespace ylands.gui
{ 
	public class YGUISlotContentEquipLoadOut : YGUISlotContent 
	{
		public EquipmentSlot m_EquipmentSlotType;

		public GameObject m_SlotImage;
		public UnityEngine.UI.Image m_LockSymbol;

		private Item m_LinkedItemInstance;

		private void OnEnable()
		{
			StartCoroutine(DelayedInit());
		}

		IEnumerator DelayedInit()
		{
			yield return null;

			UnityEngine.Debug.LogError("implement me");
		}

		public void SetContent(Item item)
		{
			RemoveContent();

			if(item == null)
			{
				return;
			}

			m_SlotImage.SetActive(false);

			m_LinkedItemInstance = item;
			AssignStandardItem(item);
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			// Nothing happens at the end of a drag when the parent slot's content is not
			// draggable.
			if(!m_ParentSlot.ContentDraggable)
			{
				return;
			}

			// set drag icon to it's place
			StartCoroutine(ResetToStartPosDel());

			// if we didnt throw this thing on GUI, drop this thing to ground
			if(!m_DroppedOverSt)
			{
				DroppedContentToGround();
			}

			// The flag is reset so a later drag is not taken as dropped on a slot.
			m_DroppedOverSt = false;
		
			// Enable GLG
			ParentSlotGrid.GLGEnabled = true;
		}

		public override void DroppedContentToGround()
		{
			RemoveContent();

			UnityEngine.Debug.LogError("implement me");
		}

		public override void OnDrop(PointerEventData eventData)
		{
			if(m_ParentSlot.ContentImmutable)
			{
				return;
			}

			// Marks that the drop landed on a slot, so the ground drop in OnEndDrag is skipped.
			m_DroppedOverSt = true;

			if(YGUISlotContent.s_ContentDragged != null)
			{
				YGUISlotContentInteractions.Evaluate(YGUISlotContent.s_ContentDragged, this, false);
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			YGUISlotContent.ContentHoveredOver = this;

			if(m_LinkedItemInstance != null)
			{
				// The tooltip shows only the translated item name and is shown only when an item
				// is linked.
				g.Tooltip.Show(ContentHintName, m_ParentSlot.TooltipPos);
			}
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			YGUISlotContent.ContentHoveredOver = null;
		}

		public override void RemoveContent()
		{
			m_LinkedItemInstance = null;
			ClearSlot();
			m_SlotImage.SetActive(true);
		}

		public override string ContentHintName
		{
			get
			{
				if(m_LinkedItemInstance == null)
				{
					return string.Empty;
				}

				string szText = m_LinkedItemInstance.NameTr;
				
				return szText;
			}
		}

		public EquipmentSlot EquipSlot
		{
			get { return m_EquipmentSlotType; }
		}
	}

}
