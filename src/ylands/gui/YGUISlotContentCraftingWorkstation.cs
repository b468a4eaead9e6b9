/*
 * Shows a workstation item prototype in a slot. SetContent clears the slot, then assigns the
 * prototype's picture and image indicator. RemoveContent resets the count, overlay and drag state.
 * Hovering refreshes the interaction hint only when a prototype is set, and leaving hides it after
 * a delay.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ylands.gui
{
	public class YGUISlotContentCraftingWorkstation : YGUISlotContent
	{
		private ItemPrototype m_WorkstationProto;
		public YGUISlotContentCraftingWorkstation()
		{
		}
		/// <summary>
		/// A null prototype leaves the slot cleared.
		/// </summary>
		public void SetContent(ItemPrototype proto)
		{
			this.RemoveContent();
			if (proto == null)
			{
				return;
			}
			this.m_WorkstationProto = proto;
			SlotGoKey slotGoKey = SlotGoKey.ForItem(proto);
			if (slotGoKey)
			{
				this.AssignSanitizedContentGo(slotGoKey);
			}
			this.ContentImageIndicator = YGUISlotContent.GetContentImageIndicator(proto);
			this.ToggleDragIfPossible(true);
		}
		/// <summary>
		/// Uses ClearSlot rather than the base RemoveContent; ParentSlot is tested because it can
		/// be missing.
		/// </summary>
		public override void RemoveContent()
		{
			this.m_WorkstationProto = null;
			if (this.ParentSlot)
			{
				this.ParentSlot.CountText = string.Empty;
				this.ParentSlot.OverlayEnabled = false;
			}
			this.ClearSlot();
			this.ToggleDragIfPossible(false);
		}
		protected override void OnExecute(int controlId)
		{
			base.OnExecute(controlId);
			Debug.Log("TEST");
		}
		/// <summary>
		/// Empty for an empty slot, otherwise the translated prototype name.
		/// </summary>
		public override string ContentHintName
		{
			get
			{
				if (this.m_WorkstationProto == null)
				{
					return string.Empty;
				}
				return this.m_WorkstationProto.NameTr;
			}
		}
		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			this.PointerEnter();
		}
		private void PointerEnter()
		{
			if (this.m_WorkstationProto != null)
			{
				CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
			}
		}
		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			this.PointerLeft();
		}
		private void PointerLeft()
		{
			CSingleton<YGUIIneractionHintManager>.Instance.HintHideDelayed();
		}
	}
}
