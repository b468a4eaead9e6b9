/*
 * A workstation catalog slot content that holds an ItemPrototype and shows it with no count text.
 * Hovering a filled slot marks it as the hovered content, shows its name as a tooltip at the slot
 * position and refreshes the interaction hint. Leaving clears the hovered mark, hides the hint and
 * clears the crafting output recipe, whether or not the slot was filled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ylands.gui
{
    public class YGUISlotContentWrkstCatalogImprov : YGUISlotContent
    {
        private ItemPrototype m_ContentItemPr;

        public void SetContent(ItemPrototype item)
        {
            RemoveContent();

            if(item == null)
            {
                return;
            }

            m_ContentItemPr = item;

            AssignStandardItem(item);

            // Cleared after AssignStandardItem, so the slot ends with no count text whatever that
            // call wrote.
            m_ParentSlot.CountText = string.Empty;

            ToggleDragIfPossible(true);
        }

        public override void RemoveContent()
        {
            m_ContentItemPr = null;
            base.RemoveContent();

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

                if(m_ContentItemPr == null)
                {
                    return string.Empty;
                }

                return m_ContentItemPr.NameTr;
            }
        }

        public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            ContentHoveredOver = this;

            // An empty slot still becomes the hovered content, but shows no tooltip or hint.
            if(m_ContentItemPr != null)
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

        protected override void OnExecute(int controlId)
        {
            base.OnExecute(controlId);
            if (controlId == OnPrimaryActivationHoldIndexEventIndicator)
            {

            }
            else if (controlId == OnClickIndexEventIndicator)
            {
                Debug.LogError("Jordan must implement this first");
            }
        }
    }
}
