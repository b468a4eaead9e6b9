/*
 * Slot content for a cell of the editor catalog selection grid. SetContent clears the old content,
 * stores the catalog entry, shows a sanitized model for it, and blanks the size text.
 * RemoveContent resets the stored entry to a new default, so Entry is not null after a clear.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ylands.gui
{
	public class YGUISlotContentEditorCatalogSelGrid : YGUISlotContent
	{
		EditorCatalogEntry m_CatalogEntry;

		public YGUISlotContentEditorCatalogSelGrid()
		{
		}

		public void SetContent(EditorCatalogEntry entry)
		{
			RemoveContent();

			m_CatalogEntry = entry;
			string szText = string.Empty;
			SlotGoKey key = entry.GetSlotGoKey();
			// The key's boolean conversion decides whether there is a model to show; without one
			// the slot stays empty but keeps the entry.
			if(key)
			{
				AssignSanitizedContentGo(key);
			}

			ParentSlot.SizeText = szText;
		}

		public override void RemoveContent()
		{
			base.RemoveContent();
			m_CatalogEntry = new EditorCatalogEntry();
		}

		protected override void OnExecute(int controlId)
		{
			base.OnExecute(controlId);
		}

		public EditorCatalogEntry Entry
		{
			get { return m_CatalogEntry; }
		}

		public override string ContentHintName
		{
			get
			{
				return string.Empty;
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
		}
	}
}
