/*
 * A workstation slot content for an upgrade ItemPrototype offered for selection. Hovering a filled
 * slot marks it hovered, shows its name as a tooltip and refreshes the interaction hint. Leaving
 * hides the hint and clears the crafting output recipe, whatever the slot holds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ylands.gui
{
    public class YGUISlotContentWrkstSelImprov : YGUISlotContent
    {
        private ItemPrototype m_ItemPrototype;

        public void SetContent(ItemPrototype item)
        {
            RemoveContent();

            if(item == null)
            {
                return;
            }

            m_ItemPrototype = item;
            AssignStandardItem(item);

            ToggleDragIfPossible(true);
        }

        public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            ContentHoveredOver = this;

            if(m_ItemPrototype != null)
            {
                g.Tooltip.Show(this.ContentHintName, m_ParentSlot.TooltipPos);
                CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
            }
        }

        public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            ContentHoveredOver = null;
            CSingleton<YGUIIneractionHintManager>.Instance.HideHint();

            g.CharPanel.CraftingOutputGUI.ClearRecipe();
        }

        public override void RemoveContent()
        {
            m_ItemPrototype = null;
            // Clears through ClearSlot rather than base.RemoveContent, as
            // YGUISlotContentWrkstInvImprov does.
            ClearSlot();

            ToggleDragIfPossible(false);
        }

        public override string ContentHintName
        {
            get
            {
                if (m_ItemPrototype == null)
                {
                    return string.Empty;
                }

                return m_ItemPrototype.NameTr;
            }
        }
    }
}
