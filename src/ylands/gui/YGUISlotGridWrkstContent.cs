/*
 * Shows the active workstation's pending jobs followed by its stash items in one grid, and keeps
 * the jobs' remaining times ticking. Populate places jobs from slot 0, continues with stash items
 * in the next slots and empties whatever is left. When there are jobs it starts RefreshTime, which
 * updates each job slot's countdown once a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ylands;

namespace ylands.gui
{
    public class YGUISlotGridWrkstContent : YGUISlotGrid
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

            // Stops the RefreshTime loop left by an earlier call, so a single countdown loop runs
            // after this refresh. The first call returns before this line, leaving its delayed
            // coroutine running.
            StopAllCoroutines();

            var jobs = station.PendingJobs;

            var slotIdx = 0;
            for (slotIdx = 0;
                slotIdx < jobs.Count && slotIdx < m_Slots.Count;
                slotIdx++)
            {
                    ((YGUISlotContentWrkstContent)Slots[slotIdx].Content).SetContent(jobs[slotIdx]);
                    Slots[slotIdx].OverlayEnabled = false;
            }

            var items = station.Stash;

            // Example: 2 jobs, 3 stash items and 8 slots put the jobs in slots 0–1 and the stash
            // items in 2–4, and the next loop empties 5–7. Stash items past the last slot are not
            // shown.
            for (int i = 0; i < items.Count && slotIdx < m_Slots.Count; slotIdx++, i++)
            {
                ((YGUISlotContentWrkstContent)Slots[slotIdx].Content).SetContent(items[i]);
                Slots[slotIdx].OverlayEnabled = false;
            }

            for (; slotIdx < m_Slots.Count; slotIdx++)
            {
                EmptySlot(slotIdx);
            }

            if (jobs.Count > 0)
            {
                StartCoroutine(RefreshTime());
            }
        }
        #endregion

        #region Coroutines

        private IEnumerator PopulateDelayed(float firstEntryShownPerc)
        {
            yield return YieldersUtil.WaitForSeconds(0.1f);
            Populate(firstEntryShownPerc);
        }

        private IEnumerator RefreshTime()
        {
            var jobs = g.CharPanel.ActiveWorkstation.PendingJobs;
            while (true)
            {
                for (var slotIdx = 0; slotIdx < jobs.Count && slotIdx < m_Slots.Count; slotIdx++)
                {
                    var job = jobs[slotIdx];
                    // Remaining seconds are the recipe duration minus the elapsed time. Slot index
                    // equals job index because jobs fill the slots from 0.
                    float time = job.Recipe.Duration - job.ElapsedTime;

                    ((YGUISlotContentWrkstContent)Slots[slotIdx].Content).UpdateCDTime(time);
                }
                // The loop never ends by itself; it runs until StopAllCoroutines in the next
                // Populate.
                yield return YieldersUtil.WaitForSeconds(1f);
            }
        }
        #endregion

        #region Private Methods

        private void EmptySlot(int slotIdx)
        {
            ((YGUISlotContentWrkstContent)Slots[slotIdx].Content).RemoveContent();
            Slots[slotIdx].CountText = string.Empty;
        }

        /// <summary>
        /// True when either a text filter or a class filter is set.
        /// </summary>
        public bool AnyFilterActive
        {
            get { return m_ActiveFilter != string.Empty || m_ActiveClass != Tag.Invalid; }
        }
        #endregion
    }
}
