/*
 * Shows the upgrades fitted to the active workstation, one slot per upgrade entry. Populate clears
 * every visible slot, then fills slot i from upgrade i, so slot positions match the upgrade list.
 * The first call is put off 0.1 seconds through PopulateDelayed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ylands;

namespace ylands.gui
{
    public class YGUISlotGridWrkstImprov : YGUISlotGrid
    {
        #region Public Methods
        public void Populate(float firstEntryShownPerc)
        {
            if (m_FirstPopulate)
            {
                m_FirstPopulate = false;
                StartCoroutine(PopulateDelayed(0f));
                return;
            }

            var station = g.CharPanel.ActiveWorkstation;

            for (var slotIdx = 0; slotIdx < m_SlotRows * m_SlotColumns; slotIdx++)
            {
                EmptySlot(slotIdx);
            }

            // Upgrades with no item leave their slot empty: entries [A, null, B] give A in slot 0,
            // an empty slot 1 and B in slot 2. Entries past rows times columns are not shown.
            for (var slotIdx = 0;
                slotIdx < m_SlotRows * m_SlotColumns && slotIdx < station.Upgrades.Count;
                slotIdx++)
            {
                if (station.Upgrades[slotIdx].Item != null)
                {
                    PopulateSlot(slotIdx, station.Upgrades[slotIdx].Item);
                }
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


        #region Slot Methods
        private void EmptySlot(int slotIdx)
        {
            ((YGUISlotContentWrkstImprov)Slots[slotIdx].Content).RemoveContent();
            Slots[slotIdx].CountText = string.Empty;
        }

        /// <summary>
        /// The overlay follows isDisabled, which defaults to false.
        /// </summary>
        private void PopulateSlot(int slotIdx, Item item, bool isDisabled = false)
        {
            ((YGUISlotContentWrkstImprov)Slots[slotIdx].Content).SetContent(item);
            Slots[slotIdx].OverlayEnabled = isDisabled;
        }

        public bool AnyFilterActive
        {
            get { return m_ActiveFilter != string.Empty || m_ActiveClass != Tag.Invalid; }
        }
        #endregion
    }
}
