/*
 * Shows the player's inventory in a fixed grid where slot i shows inventory index i. Items that
 * fail the class or name filter are still shown, with a disabled overlay when no workstation is
 * active. Inventory add, remove, count, break, swap and recolour events each trigger an immediate
 * rebuild. Hotbar changes only refresh each slot's hotbar index text. The first rebuild is delayed
 * 0.1 s and starts at position 0.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class YGUISlotGridInventory : YGUISlotGridCharPanelBase
    {
        //
        // Operations
        //
        void OnEnable()
        {
            LocalOnly<WuInventoryAdd>.Subscriptions += OnInvItemAdded;
            LocalOnly<WuItemCountChange>.Subscriptions += OnInvItemCountChanged;
            LocalOnly<WuInventoryRemove>.Subscriptions += OnInvItemRemoved;
            LocalOnly<WuBreakItem>.Subscriptions += OnLocalItemBroke;
            LocalOnly<WuInventorySwap>.Subscriptions += OnInvSwap;
            g.YHotbar.OnAnySlotContentChanged += RefreshHotbarIdx;
            LocalCallbacks.OnPlayerItemColorChange += OnLocalItemColorChanged;
        }
        void OnDisable()
        {
            LocalOnly<WuInventoryAdd>.Subscriptions -= OnInvItemAdded;
            LocalOnly<WuItemCountChange>.Subscriptions -= OnInvItemCountChanged;
            LocalOnly<WuInventoryRemove>.Subscriptions -= OnInvItemRemoved;
            LocalOnly<WuBreakItem>.Subscriptions -= OnLocalItemBroke;
            LocalOnly<WuInventorySwap>.Subscriptions -= OnInvSwap;
            LocalCallbacks.OnPlayerItemColorChange -= OnLocalItemColorChanged;
            g.YHotbar.OnAnySlotContentChanged -= RefreshHotbarIdx;
        }

        private void OnInvItemAdded(WuInventoryAdd a)
        {
            // Every handler rebuilds at once rather than deferring, so each event costs a full
            // pass over the grid.
            Populate(m_CurrFirstEntryShownPerc);
        }
        private void OnInvSwap(WuInventorySwap a)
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

        private void OnLocalItemBroke(WuBreakItem item)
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

            // srcIdx stays 0, so slot dstIdx maps straight to inventory index dstIdx. The
            // inventory must therefore be indexable up to rows × columns − 1.
            int srcIdx = 0;
            for (int dstIdx = 0; dstIdx < m_SlotRows * m_SlotColumns; ++dstIdx)
            {
                // Items that fail the filters keep their position but are flagged disabled. With
                // the filter "axe", a rope at index 3 still shows in slot 3, dimmed.
                if (g.Player.Inventory[dstIdx + srcIdx] == null)
                {
                    EmptySlot(dstIdx);
                }
                else if (!MatchesCurrFilters(g.Player.Inventory[dstIdx + srcIdx]))
                {
                    PopulateSlot(dstIdx, g.Player.Inventory[dstIdx + srcIdx], true);
                }
                else
                {
                    PopulateSlot(dstIdx, g.Player.Inventory[dstIdx + srcIdx]);
                }
            }
            // The whole inventory fits on one screen, so the bar fills its track.
            m_ScrollBar.size = 1f;


            PopulatingGrid = false;
        }

        private void RefreshHotbarIdx()
        {
            // Refreshes only the hotbar index text; the item content is left as is.
            for (int i = 0; i < Slots.Count; ++i)
            {
                ((YGUISlotContentInventory)Slots[i].Content).RefreshHotbarIdxText();
            }
        }

        IEnumerator PopulateDelayed(float firstEntryShownPerc)
        {
            yield return global::YieldersUtil.WaitForSeconds(0.1f);
            Populate(firstEntryShownPerc);

            yield break;
        }

        bool MatchesCurrFilters(Item item)
        {
            // Check class filter
            if (m_ActiveClass != Tag.Invalid && !item.Prototype.Class.Contains(m_ActiveClass))
                return false;
            // Check string filter
            if (!string.IsNullOrEmpty(m_ActiveFilter) && !item.NameTr.Contains(m_ActiveFilter))
                return false;

            return true;
        }

        private void EmptySlot(int slotIdx)
        {
            ((YGUISlotContentInventory)Slots[slotIdx].Content).RemoveContent();
            Slots[slotIdx].CountText = string.Empty;
        }

        private void PopulateSlot(int slotIdx, Item _item, bool isDisabled = false)
        {
            ((YGUISlotContentInventory)Slots[slotIdx].Content).SetContent(_item);
            // With a workstation active, this method does not touch the overlay.
            if (g.CharPanel.ActiveWorkstation == null)
            {
                if (isDisabled)
                {
                    Slots[slotIdx].Overlay.enabled = true;
                    // Broken items get their own disabled colour.
                    if (_item.IsBroken)
                    {
                        Slots[slotIdx].Overlay.color = g.LookAndFeel.DisabledBrokenItemOverlay;
                    }
                    else
                    {
                        Slots[slotIdx].Overlay.color = g.LookAndFeel.DisabledItemOverlay;
                    }
                }
            }
        }
    }
}
