using UnityEngine;
using UnityEngine.EventSystems;

namespace ylands.gui
{
	// this class is responsible for content which is displayed in the hotbar for the cube mode
	public class YGUISlotContentHotbarCM : YGUISlotContentHotbarBase
	{
		public YGUISlotContentHotbarCM()
		{
		}
	}
}
