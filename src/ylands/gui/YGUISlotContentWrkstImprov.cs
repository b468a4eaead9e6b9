/*
 * A workstation slot content for an installed upgrade Item. Hovering a filled slot marks it
 * hovered and shows its name as a tooltip. Leaving hides the tooltip and clears the mark. A click
 * selects the held upgrade in the interaction panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ylands.gui
{
    public class YGUISlotContentWrkstImprov : YGUISlotContent
    {
        private Item m_UpgradeItem;


        public void SetContent(Item item)
        {
            RemoveContent();

            if(item == null)
            {
                return;
            }

            m_UpgradeItem = item;
            AssignStandardItem(item);

            ToggleDragIfPossible(true);
        }

        public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            ContentHoveredOver = this;

            if(m_UpgradeItem != null)
            {
                g.Tooltip.Show(this.ContentHintName, m_ParentSlot.TooltipPos);
            }
        }

        public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            ContentHoveredOver = null;
            g.Tooltip.Hide();
        }

        protected override void OnExecute(int controlId)
        {
            base.OnExecute(controlId);

            // The held item is passed even when the slot is empty, in which case it is null.
            if (controlId == OnClickIndexEventIndicator)
            {
                g.InteractionPanelGUI.SelectInstalledUpgrade(m_UpgradeItem);
            }
        }

        public override void RemoveContent()
        {
            m_UpgradeItem = null;
            base.RemoveContent();

            ToggleDragIfPossible(false);
        }

        /// <summary>
        /// Empty when no upgrade is held, which also keeps the hover tooltip from showing.
        /// </summary>
        public override string ContentHintName
        {
            get
            {
                if (m_UpgradeItem == null)
                {
                    return string.Empty;
                }

                return m_UpgradeItem.NameTr;
            }
        }

        public Item Content
        {
            get { return m_UpgradeItem; }
        }
    }
}
