
/*
 * Lists the player's dyeable items and dyes, leaving out any item currently placed in the
 * colorization panel, and pages them by scroll position. Each rebuild rescans the inventory and
 * the equipped items into reused lists. Dyeables come first, inventory before equipped, and then
 * the dyes. Inventory add, remove, count and recolour events trigger an immediate rebuild. The
 * first rebuild is delayed 0.1 s and starts at 0.
 */
namespace ylands.gui
{
    public class YGUISlotGridInventoryDyeing : YGUISlotGridCharPanelBase
    {
        private System.Collections.Generic.List<Item> _dyeableItems = new System.Collections.Generic.List<Item>();
        private System.Collections.Generic.List<Item> _availableDyes = new System.Collections.Generic.List<Item>();
        /// <summary>
        /// Holds the dyeables followed by the dyes. This is the list that is paged and shown.
        /// </summary>
        private System.Collections.Generic.List<Item> _allRelevantItems = new System.Collections.Generic.List<Item>();
        //
        // Operations
        //
        void OnEnable()
        {
            LocalOnly<WuInventoryAdd>.Subscriptions += OnInvItemAdded;
            LocalOnly<WuItemCountChange>.Subscriptions += OnInvItemCountChanged;
            LocalOnly<WuInventoryRemove>.Subscriptions += OnInvItemRemoved;
            LocalCallbacks.OnPlayerItemColorChange += OnLocalItemColorChanged;
        }
        void OnDisable()
        {
            LocalOnly<WuInventoryAdd>.Subscriptions -= OnInvItemAdded;
            LocalOnly<WuItemCountChange>.Subscriptions -= OnInvItemCountChanged;
            LocalOnly<WuInventoryRemove>.Subscriptions -= OnInvItemRemoved;
            LocalCallbacks.OnPlayerItemColorChange -= OnLocalItemColorChanged;
        }

        private void OnInvItemAdded(WuInventoryAdd a)
        {
            // Each handler rebuilds at once at the stored scroll position.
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

        public override void PopulateGrid()
        {
            base.PopulateGrid();
            Populate(0f);
        }
        public override void PopulateGrid(float fromPerc)
        {
            base.PopulateGrid(fromPerc);
            Populate(fromPerc);
        }

        public override void OnFilterStringChanged(string filterText)
        {
            m_ActiveFilter = filterText;
            // Resets the scrollbar but does not rebuild here.
            m_ScrollBar.value = 1f;
        }
        public override void OnFilterClassChanged(Tag clazz)
        {
            m_ActiveClass = clazz;
            m_ScrollBar.value = 1f;
        }

        private void Populate(float firstEntryShownPerc)
        {
            PopulatingGrid = true;
            if (m_FirstPopulate)
            {
                m_FirstPopulate = false;
                // The delayed first pass always starts at 0, whatever position was passed in.
                StartCoroutine(PopulateDelayed(0f));
                return;
            }

            CSingleton<YGUISlotPreview>.Instance.HideSlotPreview();

            ScanPlayerDyesAndDyeables();
            // Items placed in the panel are left out before paging, so the lines count only what is shown.
            _allRelevantItems.RemoveAll(item => g.YCanvasGUI.ColorizationPanel.IsItemUsed(item));
            m_CurrFirstEntryShownPerc = firstEntryShownPerc;
            // For example, 13 items in 5 columns give 3 lines.
            int nLinesIn = UnityEngine.Mathf.CeilToInt((float)_allRelevantItems.Count / m_SlotColumns);

            // Paging starts at the first index for the current position.
            int srcIdx = GetFirstEntryIdx(firstEntryShownPerc, _allRelevantItems.Count);
            for (int dstIdx = 0; dstIdx < m_SlotRows * m_SlotColumns; ++dstIdx)
            {
                bool found = false;
                // srcIdx carries across slots, so each item is placed once. Used items were
                // already removed, so the usage check here normally passes.
                for ( ;srcIdx < _allRelevantItems.Count; ++srcIdx)
                {
                    if (!ItemBeingUsed(srcIdx))
                    {
                        PopulateSlot(dstIdx, _allRelevantItems[srcIdx], true);
                        // Advanced by hand because break skips the loop's own increment; without
                        // this, one item would fill every slot.
                        ++srcIdx;
                        found = true;
                        break;
                    }
                }
                // Once the items run out, the remaining slots are cleared.
                if (!found)
                {
                    EmptySlot(dstIdx);
                }
            }
            // 13 items, 5 columns and 2 rows give 3 lines, 2 steps and a size of 2/3. With no
            // items the division gives infinity, and Min clamps the size to 1.
            m_ScrollBar.numberOfSteps = UnityEngine.Mathf.Max(nLinesIn - m_SlotRows + 1, 0);
            m_ScrollBar.size = UnityEngine.Mathf.Min(1f, m_SlotRows / (float)nLinesIn);


            PopulatingGrid = false;
        }
        private bool ItemBeingUsed(int idx)
        {
            return g.YCanvasGUI.ColorizationPanel.IsItemUsed(_allRelevantItems[idx]);
        }
        System.Collections.IEnumerator PopulateDelayed(float firstEntryShownPerc)
        {
            yield return global::YieldersUtil.WaitForSeconds(0.1f);
            Populate(firstEntryShownPerc);

            yield break;
        }

        private void ScanPlayerDyesAndDyeables()
        {
            _dyeableItems.Clear();
            _availableDyes.Clear();
            _allRelevantItems.Clear();
            foreach (var item in ylands.g.Player.Inventory.AllItems)
            {
                // Dyeability is checked first, so an item that passes both tests counts only as
                // dyeable.
                if (CmdDyeObject.IsDyeableItem(item))
                {
                    _dyeableItems.Add(item);
                }
                else if (CmdDyeObject.IsDyeItem(item))
                {
                    _availableDyes.Add(item);
                }
            }
            // Scans equipment values from BODY up to _END. Values below BODY are not scanned.
            for (EquipmentSlot slot = EquipmentSlot.BODY; slot < EquipmentSlot._END; ++slot)
            {
                var item = g.Player.GetEquippedItem(slot);
                if (item != null && CmdDyeObject.IsDyeableItem(item))
                {
                    _dyeableItems.Add(item);
                }
            }
            // Dyeables are copied before dyes, which fixes the order the grid shows.
            foreach (var item in _dyeableItems)
            {
                _allRelevantItems.Add(item);
            }
            foreach (var item in _availableDyes)
            {
                _allRelevantItems.Add(item);
            }
        }

        private void EmptySlot(int slotIdx)
        {
            ((YGUISlotContentInventoryDyeables)Slots[slotIdx].Content).RemoveContent();
            Slots[slotIdx].CountText = string.Empty;
        }

        private void PopulateSlot(int slotIdx, Item _item, bool isDisabled = false)
        {
            ((YGUISlotContentInventoryDyeables)Slots[slotIdx].Content).SetContent(_item);
        }

    }

}
