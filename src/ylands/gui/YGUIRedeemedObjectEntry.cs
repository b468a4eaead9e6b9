/*
 * Displays a redeemed account property as a row: the localized name in a text field, with the
 * visual passed to the slot content, which clears its content when the row is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUIRedeemedObjectEntry : MonoBehaviour
    {
		
		
		public YGUISlotContentRedeemEntry m_RedeemEntryContent;
		public Text m_NameText;

		
    	public void Init(IAccountPropertyDescriptor propertyDesc)
    	{
            m_NameText.text = propertyDesc.GetLocalizedName();
            m_RedeemEntryContent.SetContent(propertyDesc);
    	}

		
		
		void OnDestroy()
		{
			m_RedeemEntryContent.RemoveContent();
		}

	}
}
