/*
 * Shows the potion recipes the player can use at the potion-making panel's workstation in a
 * scrolling grid. Populate asks Crafting.EvaluateRecipes for options from the known recipes, the
 * inventory and that workstation module. It fills the visible page of slots with those options,
 * empties the remaining slots, then sizes the scroll bar. Inventory events, item-colour changes
 * and both PopulateGrid overrides lead to Populate. The very first call is put off by 0.1 seconds
 * through PopulateDelayed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ylands;

namespace ylands.gui
{
    public class YGUISlotGridRecipePotionMaking : YGUISlotGridCharPanelBase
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

            // On the first call nothing is filled now; a coroutine waits 0.1 s and calls Populate
            // again, by which time m_FirstPopulate is false.
            if (m_FirstPopulate)
            {
                m_FirstPopulate = false;
                StartCoroutine(PopulateDelayed(0f));
                return;
            }

            YGUISlotPreview.Instance.HideSlotPreview(false);

            // Options are evaluated anew on each refresh; the grid keeps no recipe list of its own
            // between calls.
            var validRecipes = Crafting.EvaluateRecipes(ylands.g.Player.KnowHow.KnownRecipes,
                ylands.g.Player.Inventory,
                g.YCanvasGUI.PotMakingPanel.WorkstationModule);

            m_CurrFirstEntryShownPerc = firstEntryShownPerc;
            int nLinesIn = Mathf.CeilToInt((float)validRecipes.Count / m_SlotColumns);
            var firstEntryPos = GetFirstEntryIdx(firstEntryShownPerc, validRecipes.Count);
            // End of the visible page, capped at the list length. With 11 recipes, 3 columns, 2
            // rows and a first entry of 6 it is min(11, 12) = 11, so slots 0 to 4 are filled and
            // the next loop empties slot 5.
            var firstEntryNextPageIdx = Mathf.Min(validRecipes.Count, firstEntryPos + (m_SlotRows * m_SlotColumns));

            int slotIdx = 0;
            for (; firstEntryPos < firstEntryNextPageIdx; firstEntryPos++)
            {
                    PopulateSlot(slotIdx, validRecipes[firstEntryPos]);
                    slotIdx++;
            }
            // slotIdx carries on from the fill loop, so only the slots past the last recipe are
            // cleared.
            for (; slotIdx < m_SlotRows * m_SlotColumns; slotIdx++)
            {
                EmptySlot(slotIdx);
            }

            // Steps are the possible top lines, and the handle size is rows over lines, capped at
            // 1.
            m_ScrollBar.numberOfSteps = Mathf.Max(nLinesIn - m_SlotRows + 1, 0);
            m_ScrollBar.size = Mathf.Min(1f, m_SlotRows / (float)nLinesIn);

            PopulatingGrid = false;
        }
        
        #endregion
        #region Coroutines

        /// <summary>
        /// Waits 0.1 seconds, then refreshes with the given share; only the first Populate call
        /// starts it.
        /// </summary>
        private IEnumerator PopulateDelayed(float firstEntryShownPerc)
        {
            yield return YieldersUtil.WaitForSeconds(0.1f);
            Populate(firstEntryShownPerc);
        }
        #endregion

        #region Slot Methods
        private void EmptySlot(int slotIdx)
        {
            ((YGUISlotContentPotionRecipes)Slots[slotIdx].Content).RemoveContent();
        }

        /// <summary>
        /// The slot content must be YGUISlotContentPotionRecipes, and it receives the whole
        /// crafting option.
        /// </summary>
        private void PopulateSlot(int slotIdx, Crafting.Option cratftingOpt)
        {
            ((YGUISlotContentPotionRecipes)Slots[slotIdx].Content).SetContent(cratftingOpt);
        }
        /// <summary>
        /// Accepts only items whose prototype has the Plant class.
        /// </summary>
        private bool ItemIsValid(Item item)
        {
            if (!item.Prototype.IsClass(KnownTags.Plant))
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
