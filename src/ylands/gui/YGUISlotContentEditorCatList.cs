/*
 * Shows a catalog entry in an editor catalog list slot. SetContent clears the slot, then takes the
 * picture and size text from the entry's display data and ignores its flags. RemoveContent forgets
 * the entry. The slot has no click action of its own, and its pointer enter and exit handlers are
 * empty, so hovering shows no tooltip or scaling.
 */
using UnityEngine.EventSystems;

namespace ylands.gui
{
	public class YGUISlotContentEditorCatList : YGUISlotContent
	{
		private ICatalogEntry m_CatalogEntry;
		public YGUISlotContentEditorCatList()
		{
		}
		/// <summary>
		/// entry must not be null, because its display data is read straight away.
		/// </summary>
		public void SetContent(ICatalogEntry entry)
		{
			this.RemoveContent();
			this.m_CatalogEntry = entry;
			SlotGoKey slotGoKey;
			CatalogEntryDisplayFlags catalogEntryDisplayFlags;
			string sizeText;
			entry.GetVisualSlotDisplayData(out slotGoKey, out catalogEntryDisplayFlags, out sizeText);
			if (slotGoKey)
			{
				this.AssignSanitizedContentGo(slotGoKey);
			}
			this.ParentSlot.SizeText = sizeText;
			this.ContentImageIndicator = YGUISlotContent.EContentImageIndicator.None;
		}
		public override void RemoveContent()
		{
			base.RemoveContent();
			this.m_CatalogEntry = null;
		}
		protected override void OnExecute(int controlId)
		{
			base.OnExecute(controlId);
		}
		public ICatalogEntry Entry
		{
			get
			{
				return this.m_CatalogEntry;
			}
		}
		/// <summary>
		/// Empty for an empty slot, otherwise the entry's localized focus hint.
		/// </summary>
		public override string ContentHintName
		{
			get
			{
				if (this.m_CatalogEntry == null)
				{
					return string.Empty;
				}
				return this.m_CatalogEntry.GetLocalizedFocusHint();
			}
		}
		public override void OnPointerEnter(PointerEventData eventData)
		{
		}
		public override void OnPointerExit(PointerEventData eventData)
		{
		}
	}
}
