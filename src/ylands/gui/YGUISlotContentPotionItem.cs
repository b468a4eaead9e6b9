/*
 * A potion-making slot content that shows either a concrete Item or an ItemPrototype with a name
 * label, and resets to a localized no-item label when cleared. Each SetContent starts with
 * RemoveContent, which also sets the potion-making panel's ResultingPotion to null, so filling or
 * emptying this slot discards that result. Hovering enlarges the content fourfold unless a drag is
 * under way. Leaving restores scale 1, hides the slot preview and schedules the hint to hide.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ylands.gui
{
    public class YGUISlotContentPotionItem : YGUISlotContent
    {
        public Text m_NameLabel;

        private Item m_Content;
        private ItemPrototype m_ContentProto;

        public void SetContent(Item item)
        {
            RemoveContent();

            // A null item leaves the slot in the cleared state that RemoveContent produced.
            if(item == null)
            {
                return;
            }

            AssignStandardItem(item);

            m_Content = item;
            m_NameLabel.text = item.NameTr;

            ShowItemPopAnimation(true);
            ToggleDragIfPossible(true);
        }

        /// <summary>
        /// Only m_ContentProto is set here, so ContentHintName, which reads the Item, stays empty
        /// for prototype content. A falsy key leaves the slot without a model but still labelled,
        /// and with shownName false the label reads "?".
        /// </summary>
        public void SetContent(ItemPrototype itemProto, bool shownName = true)
        {
            RemoveContent();

            if (itemProto == null)
            {
                return;
            }
            m_ContentProto = itemProto;

            SlotGoKey key = SlotGoKey.ForItem(itemProto);

            if (key)
            {
                AssignSanitizedContentGo(key);
            }

            if (shownName)
            {
                m_NameLabel.text = itemProto.NameTr;
            }
            else
            {
                m_NameLabel.text = "?";
            }

            ShowItemPopAnimation(true);
            ToggleDragIfPossible(true);
        }

        /// <summary>
        /// Count and overlay are reset only when a parent slot exists, but the name label, both
        /// fields and the panel's potion are always cleared.
        /// </summary>
        public override void RemoveContent()
        {
            if (ParentSlot)
            {
                ParentSlot.CountText = string.Empty;
                ParentSlot.OverlayEnabled = false;
            }

            base.RemoveContent();
            m_NameLabel.text = LanguageManager.Instance.GetTextValue("gui.potionMakingPanel.noItem", false);

            m_Content = null;
            m_ContentProto = null;
            PotionMakingPanel.ResultingPotion = null;

            ToggleDragIfPossible(false);
        }

        protected override void OnExecute(int controlId)
        {
            base.OnExecute(controlId);
        }

        private void SelectCurrProduct()
        {
        }



        public override string ContentHintName
        {
            get
            {
                return m_Content == null ? string.Empty : m_Content.NameTr;
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            PointerEnter();
        }

        private void PointerEnter()
        {
            // A non-null s_ContentDragged means a drag is in progress, during which hover does not
            // enlarge the content.
            if (s_ContentDragged == null)
            {
                SetScaleAnimated(4.0f);
            }
        }

        /// <summary>
        /// Counts of 0 or 1 clear the text; 5 shows "5".
        /// </summary>
        public void ShowCount(int count = 0)
        {
            if (ParentSlot)
            {
                ParentSlot.CountText = count > 1 ? count.ToString() : string.Empty;
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            PointerLeft();

            if (CSingleton<YGUISlotPreview>.Instance != null)
            {
                CSingleton<YGUISlotPreview>.Instance.HideSlotPreview();
            }

            SetScaleAnimated(1.0f);
        }

        private void PointerLeft()
        {
            CSingleton<YGUIIneractionHintManager>.Instance.HintHideDelayed();
        }

        private YGUIPotionMakingPanel PotionMakingPanel
        {
            get { return g.YCanvasGUI.PotMakingPanel; }
        }

        public Item Content
        {
            get { return m_Content; }
        }

        public ItemPrototype ContentProto
        {
            get { return m_ContentProto; }
        }
    }
}
