/*
 * Shows a container module's content in a 3-column, 5-row scrolling window. OnOpen binds the
 * module, subscribes to slot-change and item-count world updates, and populates. OnClose
 * unsubscribes and may fire the close command; since the handlers read _containerModule, they rely
 * on being subscribed only between the two calls. Populate maps the scroll fraction to a starting
 * row, stores it in _currentScrollIndexBase, fills each visible slot with the entry at the base
 * plus the slot index, and hides slots past capacity. Slot contents are bound to the module at
 * that absolute index.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUISlotGridContainer : YGUISlotGrid
	{
		private int _firstShownEntryIndex;

		private ContainerModule _containerModule;

		// Called from the container handler
		public void OnOpen(ContainerModule module)
		{
			_containerModule = module;

			// subscribe to changes in the box
			WorldUpdateSubscription.Subscribe<WuContainerSlotChange>(OnContainerSlotChanged);
			WorldUpdateSubscription.Subscribe<WuItemCountChange>(OnItemCountChanged);

			// The fixed layout overrides the grid's serialized dimensions before the first
			// populate.
			m_SlotColumns = 3;
			m_SlotRows = 5;

			PopulateGrid();
		}

		// Called from the container handler
		public void OnClose(bool fireCloseCommand)
		{
			// A second close, or a close without a prior open, does nothing.
			if (_containerModule != null)
			{
				if (fireCloseCommand)
				{
					CmdContainerClose.Fire(_containerModule);
				}

				_containerModule = null;

				// unsubscribe from events
				WorldUpdateSubscription.Unsubscribe<WuContainerSlotChange>(OnContainerSlotChanged);
				WorldUpdateSubscription.Unsubscribe<WuItemCountChange>(OnItemCountChanged);
			}
		}

		private void OnItemCountChanged(WuItemCountChange data)
		{
			// Only items stored in this container's entity update count texts, and only in visible
			// slots showing that item.
			if (data.Item.Entity.Storage == _containerModule.Entity)
			{
				for (int i = 0; i < m_Slots.Count; i++)
				{
					var contentContainer = Slots[i].Content as YGUISlotContentContainer;
					if (contentContainer && contentContainer != null && contentContainer.Content == data.Item)
					{
						contentContainer.UpdateItemCountText();
					}
				}
			}
		}

		private void OnContainerSlotChanged(WuContainerSlotChange data)
		{
			// Matched by entity uid, so a different module instance for the same entity is handled
			// too.
			if (data.Container.Entity.Uid == _containerModule.Entity.Uid)
			{
				if (data.Container != _containerModule)
				{
					// Re-fires the change for this grid's own module with the same index and
					// content, which reaches this handler again with the matching module.
					WuContainerSlotChange.Fire(
						_containerModule,
						data.SlotIndex,
						data.Container.Content[data.SlotIndex]);
				}

				// Converts the absolute slot index to a visible one: with base 6 and index 10 the
				// visible slot is 4; anything outside 0 to 14 is scrolled out of view and ignored.
				int visibleIdx = data.SlotIndex - _currentScrollIndexBase;
				if (visibleIdx < 0 || visibleIdx >= m_SlotRows * m_SlotColumns)
				{
					return;
				}

				if (data.NewContent == null)
				{
					EmptySlot(visibleIdx);
				}
				else
				{
					PopulateSlot(visibleIdx, data.NewContent);
				}
			}
		}

        void OnEnable()
        {
        }

        void OnDisable()
        {
        }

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

        private void SetSlotContent(int slotIndex, Item item)
        {
            // A null item empties the slot but still binds it to its absolute index.
            if (item == null)
            {
                EmptySlot(slotIndex);
            }
            else
            {
                PopulateSlot(slotIndex, item);
            }
        }

        /// <summary>
        /// Populate the grid with available slots from the definition
        /// </summary>
        private void Populate(float firstEntryShownPerc)
        {
            PopulatingGrid = true;

            // The first call is deferred 0.1 seconds and always restarts at fraction 0;
            // PopulatingGrid stays set until the delayed call finishes.
            if (m_FirstPopulate)
            {
                m_FirstPopulate = false;
                StartCoroutine(PopulateDelayed(0));
                return;
            }

            // always reactivate all slots first
            for (int i = 0; i < m_SlotRows*m_SlotColumns; i++)
            {
                // Requires m_Slots to hold at least rows times columns slots.
                m_Slots[i].gameObject.SetActive(true);
            }

            // size of the full footprint of the grid in rows
            int nLines = Mathf.CeilToInt((float)(_containerModule.Content.Capacity) / (float)m_SlotColumns);

            // fully scrolled down - if this is smaller than m_SlotRows there aren't enough items and there should be no scroll bar
            int maxScrolls = Mathf.Max(nLines - m_SlotRows, 0);

            // Example with capacity 20 and 3 columns: 7 lines and 2 scrolls. At fraction 1 the
            // base is 6, entries 6 to 19 fill slots 0 to 13, and slot 14 is emptied and then
            // hidden because 6 plus 14 reaches capacity.
            int firstEntryIdx = Mathf.RoundToInt(maxScrolls * firstEntryShownPerc) * m_SlotColumns;
            int lastEntryIdx = Mathf.Min(_containerModule.Content.Capacity, firstEntryIdx + (m_SlotRows * m_SlotColumns));

            _currentScrollIndexBase = firstEntryIdx;

            int slotIdx = 0;
            while (firstEntryIdx < lastEntryIdx)
            {
                SetSlotContent(slotIdx++, _containerModule.Content[firstEntryIdx++]);
            }

            while (slotIdx < m_SlotRows*m_SlotColumns)
            {
                // Remaining visible slots are cleared so no item from an earlier scroll position
                // stays shown.
                SetSlotContent(slotIdx++, null);
            }

            // deactivate slots outside the containers capacity
            for (int i = 0; i < m_SlotRows*m_SlotColumns; i++)
            {
                // Compares the data index shown by the slot with capacity, so slots past the last
                // entry are hidden at any scroll position.
                if (_currentScrollIndexBase + i >= _containerModule.Content.Capacity)
                {
                    m_Slots[i].gameObject.SetActive(false);
                }
            }

            // needed here for the proper number of steps to be present
            RefreshScrollBar();

            PopulatingGrid = false;
        }

        private void RefreshScrollBar()
        {
            if (m_ScrollBar != null)
            {
                int nLines = Mathf.CeilToInt((float) (_containerModule.Content.Capacity)/(float) m_SlotColumns);

                // Capacity 20 in 3 columns gives 7 lines, 3 steps and a handle size of 5/7.
                m_ScrollBar.numberOfSteps = Mathf.Max(nLines - m_SlotRows + 1, 0);
                m_ScrollBar.size = Mathf.Min(1f, m_SlotRows/(float) nLines);
            }
        }

        private IEnumerator PopulateDelayed(float firstEntryShownPerc)
        {
            yield return YieldersUtil.WaitForSeconds(0.1f);
            Populate(firstEntryShownPerc);
        }

        private bool MatchesCurrFilters(Item item)
        {
            if (m_ActiveClass != Tag.Invalid && item.Prototype.Class.Contains(m_ActiveClass) != true)
            {
                return false;
            }

            if (string.IsNullOrEmpty(m_ActiveFilter) == false && item.NameTr.Contains(m_ActiveFilter) != true)
            {
                return false;
            }

            return true;
        }

        private void ToggleSlot(int slotIdx, bool enable)
        {
            Slots[slotIdx].gameObject.SetActive(enable);
        }

        #region  Tiles and other Visual Objects

        private void EmptySlot(int slotIdx)
        {
            ((YGUISlotContentContainer) Slots[slotIdx].Content).SetContainer(_containerModule, slotIdx + _currentScrollIndexBase);
            ((YGUISlotContentContainer) Slots[slotIdx].Content).RemoveContent();
            // The count label is cleared separately from the content.
            Slots[slotIdx].CountText = string.Empty;
        }

        /// <summary>
        /// Binds the content to the module at the absolute index, for example base 6 and slot 2
        /// give index 8; the overlay follows isDisabled, so a call with the default clears it.
        /// </summary>
        private void PopulateSlot(int slotIdx, Item item, bool isDisabled = false)
        {
            // pass a pointer to this grid (for dragging ops) and the data slot we're displaying
            ((YGUISlotContentContainer) Slots[slotIdx].Content).SetContainer(_containerModule, slotIdx + _currentScrollIndexBase);
            ((YGUISlotContentContainer) Slots[slotIdx].Content).SetContent(item);
            Slots[slotIdx].OverlayEnabled = isDisabled;
		}

        #endregion
    }
}
