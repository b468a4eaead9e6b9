/*
 * A workstation slot content for an upgrade Item from the inventory, with its count shown when
 * above 1. Hovering a filled slot marks it hovered and shows its name as a tooltip; leaving hides
 * the tooltip. A click makes the held item the interaction panel's active inventory upgrade.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ylands.gui
{
    public class YGUISlotContentWrkstInvImprov : YGUISlotContent
    {
        private Item m_ContentItem;

        public void SetContent(Item item)
        {
            RemoveContent();
            
            if(item == null)
            {
                return;
            }

            AssignStandardItem(item);

            // Stacks of 2 or more show the number, for example "4"; single items show nothing.
            if (item.Count > 1)
            {
                m_ParentSlot.CountText = item.Count.ToString();
            }
            else
            {
                m_ParentSlot.CountText = string.Empty;
            }

            m_ContentItem = item;

            ToggleDragIfPossible(true);
        }

        public override void RemoveContent()
        {
            m_ContentItem = null;
            // Uses ClearSlot rather than base.RemoveContent.
            ClearSlot();

            ToggleDragIfPossible(false);
        }

        /// <summary>
        /// Alias of the base SlotIdx.
        /// </summary>
        public int InventoryIdx
        {
            get { return base.SlotIdx; }
        }

        public override string ContentHintName
        {
            get {

                if(m_ContentItem == null)
                {
                    return string.Empty;
                }

                return m_ContentItem.NameTr;
            }
        }

        public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            ContentHoveredOver = this;

            if(m_ContentItem != null)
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
            if (controlId == OnPrimaryActivationHoldIndexEventIndicator)
            {

            }
            else if (controlId == OnClickIndexEventIndicator)
            {
                // Passes null when the slot is empty.
                g.InteractionPanelGUI.SetActiveUpgradeInv(m_ContentItem);
            }
        }
    }
}
