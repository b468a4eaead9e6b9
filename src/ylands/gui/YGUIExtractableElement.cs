/*
 * Displays one item-with-count entry in the GUI, filling its name, count and slot content on Init,
 * and deactivating the object on Hide so it can be filled again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class YGUIExtractableElement : MonoBehaviour
    {
        public YGUISlotContentExtractable m_Content;
        public Text m_NameText;
        public Text m_CountText;

        public void Init(ItemCountPair element)
        {
            this.gameObject.SetActive(true);
            m_NameText.text = element.Item.NameTr;
            // A count of 3 shows as "3x".
            m_CountText.text = element.Count.ToString()+"x";
            m_Content.SetContent( element );
        }
        
        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

    }
}
