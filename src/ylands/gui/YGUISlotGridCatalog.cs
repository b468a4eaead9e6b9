/*
 * Presents catalog entries as a drill-down grid. _expandedEntries is a navigation stack whose top
 * is the active entry. That entry's subentries, collected with the current filter, form the pool,
 * and the uppercase text filter then narrows the pool into _displayed, sorted by localized name.
 * Changes to mode, flags, class, text or expansion only set a refilter flag; filtering runs lazily
 * in the next Populate. Populate pages _displayed into the slots by scroll fraction and reserves
 * slot 0 for a back button while the view is below the root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class YGUISlotGridCatalog : YGUISlotGridCharPanelBase
    {
        /// <summary>
        /// Null means the search terms must be rebuilt from m_ActiveFilter during the next
        /// populate.
        /// </summary>
        private string[] _nameFilter;
        /// <summary>
        /// Navigation stack: index 0 is the root for the current filter mode, and each expansion
        /// pushes one entry.
        /// </summary>
        List<ICatalogEntry> _expandedEntries = new List<ICatalogEntry>();
        /// <summary>
        /// Unfiltered subentries of the active entry, recollected whenever the active entry, the
        /// flags or favorites change.
        /// </summary>
        List<ICatalogEntry> _currentEntryPool = new List<ICatalogEntry>();
        List<ICatalogEntry> _displayed = new List<ICatalogEntry>();

        private CatalogFilterMode _filterMode;
        private CatalogItemFilterMode _itemMode;
        /// <summary>
        /// Item mode from the previous SetFilterMode call, compared there to decide whether the
        /// root must be rebuilt.
        /// </summary>
        private CatalogItemFilterMode _lastItemMode;

        /// <summary>
        /// Starts true so the first populate filters the pool.
        /// </summary>
        private bool _reapplyTextFilter = true;

        CatalogEntryFilter _filter = new CatalogEntryFilter()
                                     {
                                         Flags = CatalogFilterFlags.WithEverything,
                                         Class = Tag.Invalid
                                     };

        public ICatalogEntry ActiveEntry
        {
            // Top of the stack, or null before any root has been set.
            get { return _expandedEntries.Count == 0 ? null : _expandedEntries.Back(); }
        }

        private bool CanCollapse
        {
            // A back step exists only below the root, which means two or more entries on the
            // stack.
            get { return _expandedEntries.Count > 1; }
        }

        public CatalogFilterFlags FilterFlags
        {
            get { return _filter.Flags; }
            set
            {
                if (FilterFlags != value)
                {
                    _filter.Flags = value;

                    // With nothing expanded there is no pool to recollect; the new flags take
                    // effect at the next expansion.
                    if (_expandedEntries.Count > 0)
                    {
                        _currentEntryPool.Clear();
                        ActiveEntry.CollectGroupSubentries(_currentEntryPool, _filter);
                        RequestRefilter();
                    }
                }
            }
        }

        /// <summary>
        /// Expanding a class group also switches the filter class to that group's class before the
        /// subentries are collected.
        /// </summary>
        public void ExpandEntry(ICatalogEntry entry)
        {
            _expandedEntries.Add(entry);
            _currentEntryPool.Clear();

            if (entry is CatalogClassGroupEntry)
            {
                _filter.Class = (entry as CatalogClassGroupEntry)._myClass;
            }

            ActiveEntry.CollectGroupSubentries(_currentEntryPool, _filter);
            RequestRefilter();
        }

        public void CollapseOneLevel()
        {
            // Expects at least two entries, because ActiveEntry is read after the pop to rebuild
            // the pool.
            _expandedEntries.PopBack();
            _currentEntryPool.Clear();
            ActiveEntry.CollectGroupSubentries(_currentEntryPool, _filter);
            RequestRefilter();
        }

        public void RefreshAfterFavoriteChanged()
        {
            _currentEntryPool.Clear();
            ActiveEntry.CollectGroupSubentries(_currentEntryPool, _filter);
            RequestRefilter();
        }

        private void ResetToRootEntry(ICatalogEntry newRoot)
        {
            // Clearing first leaves the new root as the only entry, so the depth becomes one.
            _expandedEntries.Clear();
            ExpandEntry(newRoot);
        }

        public override void OnFilterClassChanged(Tag clazz)
        {
            // SetFilterMode resets the root only in some cases, so the refilter is requested here
            // in every case.
            RequestRefilter();
            SetFilterMode(CatalogFilterMode.Class, _itemMode, clazz);
        }

        public string GetLocalizedSearchHintText()
        {
            if (ActiveEntry == null)
            {
                return string.Empty;
            }

            // Each level beyond the root adds one ".../"; three expanded entries produce
            // ".../.../" followed by the hint.
            string prefix = string.Empty;

            // the root entry is always depth 1 so start with index 1 (second)
            for (int i = 1; i < _expandedEntries.Count; i++)
            {
                prefix += ".../";
            }

            prefix += ActiveEntry.GetLocalizedSearchHint(_filter.Flags);

            return prefix;
        }

        public override void OnFilterStringChanged(string filterstr)
        {
            filterstr = filterstr.ToUpper();

            // Only a changed string drops the cached search terms and requests a refilter.
            if (filterstr.Equals(m_ActiveFilter) == false)
            {
                m_ActiveFilter = filterstr;
                _nameFilter = null;
                RequestRefilter();
            }
        }

        internal void SetItemMode(CatalogItemFilterMode itemMode)
        {
            _itemMode = itemMode;

            // Writes the flags directly without recollecting the pool; any other mode value leaves
            // the flags unchanged.
            switch (itemMode)
            {
                case CatalogItemFilterMode.ALL:
                    _filter.Flags = CatalogFilterFlags.WithEverything;
                    break;

                case CatalogItemFilterMode.ITEMS:
                    _filter.Flags = CatalogFilterFlags.WithItems;
                    break;

                case CatalogItemFilterMode.OBJECTS:
                    _filter.Flags = CatalogFilterFlags.WithObjects;
                    break;
            }
        }

        public void SetFilterMode(CatalogFilterMode filterMode, CatalogItemFilterMode itemMode, Tag clazz)
        {
            _filterMode = filterMode;
            // The favorite, trending and class constraints are cleared first, so only the chosen
            // mode's constraint remains.
            _filter.OnlyFavorite = false;
            _filter.OnlyTrending = false;
            _filter.Class = Tag.Invalid;

            ICatalogEntry newRootEntry;

            switch (filterMode)
            {
                case CatalogFilterMode.Favorites:
                    newRootEntry = CatalogEntryLibrary.Favorites_;
                    _filter.OnlyFavorite = true;
                    break;

                case CatalogFilterMode.Themes:
                    newRootEntry = CatalogEntryLibrary.Themes;
                    break;

                case CatalogFilterMode.Trending:
                    _filter.OnlyTrending = true;
                    newRootEntry = CatalogEntryLibrary.Trending;
                    break;

                case CatalogFilterMode.Class:
                    _filter.Class = clazz;
                    newRootEntry = CatalogEntryLibrary.GetClassEntry(clazz);
                    break;

                default:
                    // An unknown mode is logged and returns before the item mode or root is
                    // touched, though the constraints above are already cleared.
                    Debug.LogErrorFormat("unrecognized catalog filter mode: {0}", filterMode);
                    return;
            }

            SetItemMode(itemMode);

            // The current expansion is kept only when the stack holds just this same root and the
            // item mode is unchanged; a drilled-down view is always reset to the new root.
            if (_expandedEntries.Count == 0 ||
                _expandedEntries.Count > 1 ||
                ActiveEntry != newRootEntry ||
                _lastItemMode != itemMode)
            {
                ResetToRootEntry(newRootEntry);
            }

            _lastItemMode = itemMode;
        }

        public CatalogFilterMode GetFilterMode()
        {
            return _filterMode;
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

        /// <summary>
        /// Returns whether the filter string object should respond re-search the catalog database and possibly
        /// update the entry pool.
        /// </summary>
        /// <returns></returns>
        private bool CheckAndClearNeedsRefilter()
        {
            // One-shot: reading the flag clears it, so each request causes at most one refilter.
            bool yap = _reapplyTextFilter;
            _reapplyTextFilter = false;

            return yap;
        }

        #region  Core

        /// <summary>
        /// Fills the catalog grid with entries appropriate to our choice of first visible class and subclasses
        /// </summary>
        private void Populate(float firstEntryShownPerc)
        {
            // The first populate is deferred 0.1 seconds through a coroutine; the flag is cleared
            // first, so the delayed call takes the normal path.
            if (m_FirstPopulate)
            {
                m_FirstPopulate = false;
                StartCoroutine(PopulateDelayed(firstEntryShownPerc));
                return;
            }

            // hide any visible preview tooltip
            CSingleton<YGUISlotPreview>.Instance.HideSlotPreview(false);

            EnsureFilterUpToDate();

            for (int i = 0; i < m_Slots.Count; i++)
            {
                EmptySlot(i);
            }
            
            // The back button occupies one cell, so it counts as an entry in the line and scroll
            // arithmetic.
            int nRestOfCells = _displayed.Count + (CanCollapse ? 1 : 0);

            int nLinesIn = Mathf.CeilToInt((float) nRestOfCells / (float) m_SlotColumns);

            int maxScrolls = Mathf.Max(nLinesIn - m_SlotRows, 0);

            int firstEntryIdx = Mathf.RoundToInt(maxScrolls * firstEntryShownPerc) * m_SlotColumns;
            int lastEntryIdx = Mathf.Min(nRestOfCells, firstEntryIdx + (m_SlotRows * m_SlotColumns));

            int slotIdx = 0;

            if (CanCollapse)
            {
                // Example with 9 columns and 5 rows: 20 entries below the root make 21 cells and 3
                // lines, so there is no scroll. lastEntryIdx drops from 21 to 20, the back button
                // takes slot 0, and entries 0 to 19 fill slots 1 to 20.
                lastEntryIdx--;

                // only display the back button if we're at the first position
                if (firstEntryIdx == 0)
                {
                    ((YGUISlotContentCatalog)Slots[0].Content).ShowLargeExpandSymbol(true);
                    slotIdx++;
                }
            }
            else
            {
                ((YGUISlotContentCatalog)Slots[0].Content).ShowLargeExpandSymbol(false);
            }

            // Slots past the last entry stay empty from the clearing loop above.
            while (firstEntryIdx < lastEntryIdx)
            {
                PopulateSlot(slotIdx++, _displayed[firstEntryIdx++]);
            }

            RefreshScrollBar(nRestOfCells);
        }

        IEnumerator PopulateDelayed(float firstEntryShownPerc)
        {
            yield return YieldersUtil.WaitForSeconds(.1f);
            Populate(firstEntryShownPerc);
        }

        private void PopulateSlot(int slotIdx, ICatalogEntry entry)
        {
            ((YGUISlotContentCatalog) Slots[slotIdx].Content).SetContent(entry);
        }

        private void EmptySlot(int slotIdx)
        {
            ((YGUISlotContentCatalog) Slots[slotIdx].Content).RemoveContent();
        }

        public void ResetScrollBar()
        {
        }

        /// <summary>
        /// Ensures the filter results are cached and up to date.
        /// </summary>
        private void EnsureFilterUpToDate()
        {
            // Refilters when a refilter was requested or when the text changed, since a text
            // change nulls the cached terms.
            if (CheckAndClearNeedsRefilter() || _nameFilter == null)
            {
                _nameFilter = MultiSubstringFilter.GetFilterString(m_ActiveFilter);

                List<ICatalogEntry> entryPool = _currentEntryPool;
                _displayed.Clear();

                CatalogEntryFilter fuu = _filter;
                // fuu carries the search terms and is handed to each pool entry, which appends its
                // own matches to _displayed.
                fuu.SearchString = _nameFilter;

                // modifies _displayed
                foreach (ICatalogEntry entry in entryPool)
                {
                    entry.MatchFilterString(_displayed, fuu);
                }

                System.Globalization.CompareInfo cultureCompare = LanguageManager.Instance.CurrentCultureInfo.CompareInfo;
                
                // Sorting uses the current language's culture rules for localized names, so the
                // order follows the language rather than the pool.
                _displayed.Sort((x, y) =>
                    cultureCompare.Compare(x.LocalizedName, y.LocalizedName));

                RefreshScrollBar(_displayed.Count);

                // Every fresh filter result sets the scroll bar value to 1.
                m_ScrollBar.value = 1f;
            }
        }

        private void RefreshScrollBar(int nDisplayed)
        {
            int nLinesIn = Mathf.CeilToInt((float) nDisplayed / (float) m_SlotColumns);

            // Steps equal the scroll positions plus one: 100 entries in 9 columns give 12 lines, 8
            // steps and a handle size of 5/12. With no entries the line count is 0, so the float
            // division yields infinity, size is clamped to 1 and steps to 0.
            m_ScrollBar.numberOfSteps = Mathf.Max(nLinesIn - m_SlotRows + 1, 0);
            m_ScrollBar.size = Mathf.Min(1f, m_SlotRows / (float) nLinesIn);
        }

        /// <summary>
        /// Asks us to refresh our child list of entries from database
        /// </summary>
        private void RequestRefilter()
        {
            // Only marks the cache stale; nothing is refiltered until the next Populate.
            _reapplyTextFilter = true;
        }

        #endregion
    }
}
