/*
 * Lists the inventory items that can serve as upgrades for the active workstation. Local inventory
 * events and both PopulateGrid overrides call Populate. Populate empties every slot, builds the
 * list with GetAvailableItemUpgradesPM and fills slots in order from 0. The first call is put off
 * 0.1 seconds through PopulateDelayed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ylands;

namespace ylands.gui
{
    public class YGUISlotGridWrkstInventory : YGUISlotGrid
    {
        /// <summary>
        /// Public, so Unity serializes it; inside this class it is only read through
        /// SelectedItemInfoGUI.
        /// </summary>
        public YGUIWrkstUpgradeInfo m_SelItemInfoGUI;
        #region MonoBehaviour Events

        /// <summary>
        /// The handlers added here are removed in OnDisable, so a disabled grid gets no inventory
        /// events.
        /// </summary>
        private void OnEnable()
        {
            LocalOnly<WuInventoryAdd>.Subscriptions += OnInvItemAdded;
            LocalOnly<WuItemCountChange>.Subscriptions += OnInvItemCountChanged;
            LocalOnly<WuInventoryRemove>.Subscriptions += OnInvItemRemoved;
        }

        private void OnDisable()
        {
            LocalOnly<WuInventoryAdd>.Subscriptions -= OnInvItemAdded;
            LocalOnly<WuItemCountChange>.Subscriptions -= OnInvItemCountChanged;
            LocalOnly<WuInventoryRemove>.Subscriptions -= OnInvItemRemoved;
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

        private void Populate(float firstEntryShownPerc)
        {
            // The first call fills nothing now and refreshes again after 0.1 s.
            if (m_FirstPopulate)
            {
                m_FirstPopulate = false;
                StartCoroutine(PopulateDelayed(0f));
                return;
            }

            // All slots are cleared first, so when the list shrinks no slot keeps an item from the
            // last refresh.
            EmptyAllSlots();

            var items = GetAvailableItemUpgradesPM();
            // Fills one slot for each matching item, up to the slot count.
            for (int i = 0; i < items.Count && i < m_Slots.Count; i++)
            {
                PopulateSlot(i, items[i], false);
            }
        }
        #endregion

        #region Coroutines

        private IEnumerator PopulateDelayed(float firstEntryShownPerc)
        {
            yield return YieldersUtil.WaitForSeconds(0.1f);
            Populate(firstEntryShownPerc);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Passes an item only if it meets each filter that is set. An active class must be among
        /// the prototype's classes, and a non-empty filter text must occur in the translated name;
        /// string.Contains matches case-sensitively.
        /// </summary>
        private bool MatchesCurrFilters(Item item)
        {
            if (m_ActiveClass != Tag.Invalid &&
                !item.Prototype.Class.Contains(m_ActiveClass))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(m_ActiveFilter) &&
                !item.NameTr.Contains(m_ActiveFilter))
            {
                return false;
            }

            return true;
        }

        private void EmptyAllSlots()
        {
            // Covers every slot in m_Slots, not only rows times columns.
            for (var slotIdx = 0; slotIdx < m_Slots.Count; ++slotIdx)
            {
                EmptySlot(slotIdx);
            }
        }

        private void EmptySlot(int slotIdx)
        {
            ((YGUISlotContentWrkstInvImprov)Slots[slotIdx].Content).RemoveContent();
            Slots[slotIdx].CountText = string.Empty;
        }

        private void PopulateSlot(int slotIdx, Item item, bool isDisabled = false)
        {
            ((YGUISlotContentWrkstInvImprov)Slots[slotIdx].Content).SetContent(item);
            Slots[slotIdx].OverlayEnabled = isDisabled;
        }
        private void PopulateSlot(int slotIdx, ItemPrototype item, bool isDisabled = false)
        {
            ((YGUISlotContentWrkstCatalogImprov)Slots[slotIdx].Content).SetContent(item);
            Slots[slotIdx].OverlayEnabled = isDisabled;
        }

        /// <summary>
        /// Returns an empty list when the active workstation has no model. Items keep inventory
        /// order, and two items of the same prototype both appear. Example: upgrades naming
        /// prototypes P and Q with an inventory of [P, R, Q] give [P, Q].
        /// </summary>
        private List<Item> GetAvailableItemUpgradesPM()
        {
            List<Item> availableItems = new List<Item>();
            var workstation = g.CharPanel.ActiveWorkstation.Model;
            if (workstation == null)
            {
                return availableItems;
            }

            foreach (var item in ylands.g.Player.Inventory.AllItems)
            {
                // An item is added once when any upgrade entry names its prototype.
                foreach (var upgrade in workstation.Upgrades)
                {
                    if (upgrade.UpgradeItem == item.Prototype)
                    {
                        availableItems.Add(item);
                        break;
                    }
                }
            }

            return availableItems;
        }

        public YGUIWrkstUpgradeInfo SelectedItemInfoGUI
        {
            get { return m_SelItemInfoGUI; }        
        }
        #endregion
    }
}
