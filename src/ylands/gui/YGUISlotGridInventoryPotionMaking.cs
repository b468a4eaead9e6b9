/*
 * Shows the local player's potion ingredients in a scrolling grid of slots. Inventory add, remove
 * and count events, item-colour changes and both PopulateGrid overrides all end in Populate.
 * Populate takes the inventory items that pass ItemIsValid and skips to the first entry for the
 * scroll share. It then fills each visible slot in order, empties the rest, and sizes the scroll
 * bar to the number of lines. Event refreshes reuse m_CurrFirstEntryShownPerc, which Populate
 * stores, so they keep the scroll position.
 */
using System.Linq;
using UnityEngine;
using ylands;

namespace ylands.gui
{
    public class YGUISlotGridInventoryPotionMaking : YGUISlotGridCharPanelBase
    {
        #region MonoBehaviour Events

        private void OnEnable()
        {
            LocalOnly<WuInventoryAdd>.Subscriptions += OnInvItemAdded;
            LocalOnly<WuItemCountChange>.Subscriptions += OnInvItemCountChanged;
            LocalOnly<WuInventoryRemove>.Subscriptions += OnInvItemRemoved;
            LocalCallbacks.OnPlayerItemColorChange += OnLocalItemColorChanged;
        }

        private void OnDisable()
        {
            LocalOnly<WuInventoryAdd>.Subscriptions -= OnInvItemAdded;
            LocalOnly<WuItemCountChange>.Subscriptions -= OnInvItemCountChanged;
            LocalOnly<WuInventoryRemove>.Subscriptions -= OnInvItemRemoved;
            LocalCallbacks.OnPlayerItemColorChange -= OnLocalItemColorChanged;
        }
        #endregion

        #region Callbacks
        private void OnInvItemAdded(WuInventoryAdd a)
        {
            Populate(m_CurrFirstEntryShownPerc);
        }

        private void OnInvItemRemoved(WuInventoryRemove a)
        {
            Populate(m_CurrFirstEntryShownPerc);
        }

        private void OnInvItemCountChanged(WuItemCountChange a)
        {
            Populate(m_CurrFirstEntryShownPerc);
        }
        private void OnLocalItemColorChanged(Item item)
        {
            Populate(m_CurrFirstEntryShownPerc);
        }
        #endregion

        #region Public Methods
        public override void PopulateGrid()
        {
            base.PopulateGrid();
            Populate(0);
        }

        public override void PopulateGrid(float fromPerc)
        {
            base.PopulateGrid(fromPerc);
            Populate(fromPerc);
        }

        public override void OnFilterStringChanged(string filterText)
        {
            m_ActiveFilter = filterText;
            m_ScrollBar.value = 1f; // reset scrollbar position
        }

        public override void OnFilterClassChanged(Tag clazz)
        {
            m_ActiveClass = clazz;
            m_ScrollBar.value = 1f; // reset scrollbar position
        }
        #endregion

        #region Private Methods
        private void Populate(float firstEntryShownPerc)
        {
            PopulatingGrid = true;

            // The first call only clears m_FirstPopulate and fills nothing; slots are filled from
            // the second call on.
            if (m_FirstPopulate)
            {
                m_FirstPopulate = false;
                return;
            }

            // Any slot preview that is showing is hidden before the slots are refilled.
            YGUISlotPreview.Instance.HideSlotPreview(false);

            // Copied to a list so the scan works on a snapshot taken at the start of the refresh;
            // only the valid items are kept, so the lines count only what is shown.
            var items = ylands.g.Player.Inventory.AllItems.Where(ItemIsValid).ToList();
            m_CurrFirstEntryShownPerc = firstEntryShownPerc;
            // Lines needed for all valid items, rounded up: 10 items in 4 columns give ceil(2.5) =
            // 3 lines.
            int nLinesIn = Mathf.CeilToInt((float)items.Count / m_SlotColumns);

            int idxItemsBuffer = GetFirstEntryIdx(firstEntryShownPerc, items.Count);
            // Walks every visible slot, rows times columns; each slot takes the next item at
            // idxItemsBuffer, or is emptied once the items run out.
            for (var slotIdx = 0; slotIdx < m_SlotRows * m_SlotColumns; slotIdx++)
            {
                var foundItemToPopulate = false;
                for (; idxItemsBuffer < items.Count; idxItemsBuffer++)
                {
                    if (idxItemsBuffer < items.Count && ItemIsValid(items[idxItemsBuffer]))
                    {
                        PopulateSlot(slotIdx, items[idxItemsBuffer], true);
                        // The break skips the for-loop increment, so the index is advanced here to
                        // move past the item just placed.
                        idxItemsBuffer++;
                        foundItemToPopulate = true;
                        break;
                    }
                }

                if (!foundItemToPopulate)
                {
                    EmptySlot(slotIdx);
                }
            }

            // One step per possible top line; the handle's size is the share of lines shown.
            m_ScrollBar.numberOfSteps = Mathf.Max(nLinesIn - m_SlotRows + 1, 0);
            // With 3 lines and 2 rows the bar gets 3 - 2 + 1 = 2 steps and a size of 2/3. With no
            // items there are 0 lines: rows / 0f is infinity, so Mathf.Min caps the size at 1 and
            // the steps fall to 0.
            m_ScrollBar.size = Mathf.Min(1f, m_SlotRows / (float)nLinesIn);

            PopulatingGrid = false;
        }
        /// <summary>
        /// Accepts an item when its prototype has the PotionIngredient class or its prototype ID is
        /// 1016; everything else is left out of the grid.
        /// </summary>
        private bool ItemIsValid(Item item)
        {
            if (!item.Prototype.IsClass(KnownTags.PotionIngredient) &&
                (int)item.Prototype.ID != 1016)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Slot Methods
        /// <summary>
        /// Each slot's content must be YGUISlotContentInventoryPotIngredients, or the cast throws.
        /// </summary>
        private void EmptySlot(int slotIdx)
        {
            ((YGUISlotContentInventoryPotIngredients)Slots[slotIdx].Content).RemoveContent();
            Slots[slotIdx].CountText = string.Empty;
        }

        private void PopulateSlot(int slotIdx, Item item, bool isDisabled = false)
        {
            ((YGUISlotContentInventoryPotIngredients)Slots[slotIdx].Content).SetContent(item);
        }
        #endregion
    }
}
