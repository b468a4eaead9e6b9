/*
 * Ties a load-out grid of slots to the local player's inventory. While the component is enabled it
 * listens for local add, count-change and remove events, and each of them, like the two
 * PopulateGrid overrides, ends in Populate. Event refreshes pass m_CurrFirstEntryShownPerc so the
 * grid keeps its scroll position, while PopulateGrid() starts from 0. The slot helpers cast each
 * slot's content to YGUISlotContentInventoryLoadOut, so every slot in Slots must carry that
 * content type.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ylands;

namespace ylands.gui
{
    public class YGUISlotGridInventoryLoadOut : YGUISlotGrid
    {
        #region MonoBehaviour Events

        /// <summary>
        /// The handlers added here are removed in OnDisable, so a disabled grid gets no inventory
        /// events; the two lists must stay matched.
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

        /// <summary>
        /// The base class handles the call first, then this grid refreshes from the given scroll
        /// share.
        /// </summary>
        public override void PopulateGrid(float fromPerc)
        {
            base.PopulateGrid(fromPerc);
            Populate(fromPerc);
        }
        #endregion
        #region Private Methods
        private void Populate(float firstEntryShownPerc)
        {
            Debug.LogError("obsolete");
        }
        #endregion
        #region Coroutines

        private IEnumerator PopulateDelayed(float firstEntryShownPerc)
        {
            yield return YieldersUtil.WaitForSeconds(0.1f);
            Populate(0);
        }
        #endregion

        #region Slot Methods
        /// <summary>
        /// Clears the slot's content and its count text; slotIdx must be a valid index into Slots.
        /// </summary>
        private void EmptySlot(int slotIdx)
        {
            ((YGUISlotContentInventoryLoadOut)Slots[slotIdx].Content).RemoveContent();
            Slots[slotIdx].CountText = string.Empty;
        }

        /// <summary>
        /// The overlay follows isDisabled, so a reused slot drops an overlay left from an earlier
        /// item.
        /// </summary>
        private void PopulateSlot(int slotIdx, Item item, bool isDisabled = false)
        {
            ((YGUISlotContentInventoryLoadOut)Slots[slotIdx].Content).SetContent(item);
            Slots[slotIdx].OverlayEnabled = isDisabled;
        }
        #endregion
    }
}
