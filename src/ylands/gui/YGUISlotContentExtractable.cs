using UnityEngine;
using UnityEngine.EventSystems;

namespace ylands.gui
{ 
	// Item content used in workstation to display extracted items
	public class YGUISlotContentExtractable : YGUISlotContent
	{
		public YGUISlotContentExtractable()
		{

		}

		public void SetContent(ItemCountPair content)
		{
			RemoveContent();

			if(content.Item == null)
			{
				return;
			}

			AssignStandardItem(content.Item);
			ToggleDragIfPossible(true);
		}
	}
}
