using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    /// <summary>
    /// Manages a grid of slots and their contents. This doesn't specify the concrete slot content readers
    /// though, so this should be inherited from and overridden for each use (character screen, container open,
    /// and so on).
    /// </summary>
    public class YGUISlotGrid : MonoBehaviour
    {
        #region  Templates

        /// <summary>
        /// Unity callback, initializes the grid
        /// </summary>
        protected virtual void Awake()
        {
            // In the editor the data source may not exist yet when the grid wakes, so it is
            // created here first.
            if (Application.isEditor)
            {
                DataSource.InitSingleton();
            }

            EnsureInitDone();
            m_ActiveClass = Tag.Invalid;
            m_ActiveFilter = string.Empty;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Whether we're already initialized or not.
        /// </summary>
        protected bool m_InitDone;

        /// <summary>
        /// Slots are collected once; later PopulateGrid calls hit this guard and keep the same slot
        /// list.
        /// </summary>
        private void EnsureInitDone()
        {
            if (m_InitDone)
            {
                return;
            }

            AssignSlots();
            m_ParentCanvas = GetParentCanvas();
            m_InitDone = true;
        }

        /// <summary>
        /// Sometimes the GridLayoutGroup needs a refresh when the slot objects change and the grid isn't refreshed
        /// for a while. (but still visible)
        /// </summary>
        private void EnableGridLayoutGroup(bool enable)
        {
            GridLayoutGroup glg = GetComponent<GridLayoutGroup>();
            if (glg)
            {
                glg.enabled = enable;
            }
        }

        /// <summary>
        /// Assigns slot components for all YGUISlot objects attached to us
        /// </summary>
        private void AssignSlots()
        {
            m_Slots.Clear();
            YGUISlot slot;
            int cnt = 0;

            // Only direct children are scanned, and a slot's grid index counts only children that
            // carry a YGUISlot.
            foreach (Transform tr in transform)
            {
                if ((slot = tr.GetComponent<YGUISlot>()) != null)
                {
                    m_Slots.Add(slot);

                    slot.Init(this, cnt);

                    if (m_SlotsSelectable)
                    {
                        // Without an explicit initial selection the first slot is selected; a set
                        // initial selection that is never found leaves nothing selected.
                        if ((cnt == 0 && m_InitialSelection == null) || m_InitialSelection == slot)
                        {
                            this.SelectedSlot = slot;
                        }
                    }

                    cnt++;
                }
            }
        }

        /// <summary>
        /// Obtains the parent canvas recursively
        /// </summary>
        private Canvas GetParentCanvas()
        {
            Transform cn = transform;
            Canvas rn = null;

            // Walks up from this object and stops at the first Canvas, so the nearest enclosing
            // canvas wins; null if none.
            while (cn != null && rn == null)
            {
                rn = cn.GetComponent<Canvas>();

                cn = cn.parent;
            }

            return rn;
        }

        #endregion

        #region  Operation

        /// <summary>
        /// Whether a grid is currently being populated
        /// </summary>
        protected static bool s_PopulatingGrid;

        // ReSharper disable once ConvertToAutoPropertyWhenPossible
        public static bool PopulatingGrid
        {
            get { return s_PopulatingGrid; }
            set { s_PopulatingGrid = value; }
        }

        [SerializeField]
        public YGUISlot m_InitialSelection;
        protected Canvas m_ParentCanvas;
        
        /// <summary>
        /// Fills all the slots with our entries- depends on specified settings
        /// </summary>
        public virtual void PopulateGrid()
        {
            EnsureInitDone();
        }

        /// <summary>
        /// Fill the grid from a specific scroll position
        /// </summary>
        public virtual void PopulateGrid(float fromPerc)
        {
            EnsureInitDone();
        }

        /// <summary>
        /// Whether any slots selection is supported
        /// </summary>
        public bool SlotsAreSelectable
        {
            get { return m_SlotsSelectable; }
        }

        public bool m_SlotsSelectable = true;

        public Canvas ParentCanvas
        {
            get { return m_ParentCanvas; }
            set { m_ParentCanvas = value; }
        }

        public int SlotsCount
        {
            get { return m_Slots.Count; }
        }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public List<YGUISlot> Slots
        {
            get { return m_Slots; }
        }

        protected List<YGUISlot> m_Slots = new List<YGUISlot>();

        protected YGUISlot m_SelectedSlot;
        protected int m_SelectedSlotIdx;

        protected float m_CurrFirstEntryShownPerc;
        public int _currentScrollIndexBase;
        protected bool m_FirstPopulate = true;
        public int m_SlotRows = 5;
        public int m_SlotColumns = 9;

        /// <summary>
        /// Selects the previous slot (see YGUISlotGrid.SelectedSlotIdx)
        /// </summary>
        public void SelectPrevSlot()
        {
            if (!m_SlotsSelectable)
            {
                return;
            }

            this.SelectedSlotIdx--;
        }

        /// <summary>
        /// Selects the next slot (see YGUISlotGrid.SelectedSlotIdx)
        /// </summary>
        public void SelectNextSlot()
        {
            if (!m_SlotsSelectable)
            {
                return;
            }

            this.SelectedSlotIdx++;
        }

        /// <summary>
        /// Whether we're active.
        /// </summary>
        protected bool m_IsActive;

        /// <summary>
        /// "opens" or "closes" this grid for use. does not have an effect on regular <see cref="PopulateGrid()"/> or init.
        /// </summary>
        /// <param name="enable"></param>
        public void Enable(bool enable)
        {
            // Repeated calls with the same state are ignored, so the layout group is only turned
            // off on a real change.
            if (m_IsActive == enable)
            {
                return;
            }

            gameObject.SetActive(enable);
            m_IsActive = enable;

            // The layout group is left disabled after either change; code that needs a relayout
            // has to enable it through GLGEnabled.
            EnableGridLayoutGroup(false);
        }

        /// <summary>
        /// Toggles visibility of the overlay objects of all slot contents in the grid
        /// </summary>
        public void ToggleOverlayAll(bool enable)
        {
            foreach (YGUISlot slot in Slots)
            {
                ToggleOverlay(slot, enable);
            }
        }

        private void ToggleOverlay(YGUISlot slot, bool enable)
        {
            slot.OverlayEnabled = enable;
        }

        /// <summary>
        /// Sets all overlays to inverted given enable flag of this slot
        /// </summary>
        public void ToggleOverlayAllButOne(YGUISlot slot, bool enable)
        {
            Debug.Log("ToggleOverlayAllButOne " + enable);

            ToggleOverlayAll(enable);
            // Order matters: setting all first and then flipping the one slot leaves exactly that
            // slot opposite the rest.
            ToggleOverlay(slot, !enable);
        }

        public YGUISlot SelectedSlot
        {
            get { return m_SelectedSlot; }
            // The selected slot and the selected index set each other; each side returns early
            // when already equal, which stops the recursion.
            set
            {
                if (value == SelectedSlot || !m_SlotsSelectable)
                {
                    return;
                }

                if (SelectedSlot != null)
                {
                    SelectedSlot.OnDeselect();
                }

                m_SelectedSlot = value;
                // Passing null here throws after the old slot was deselected, so the setter
                // expects a non-null slot.
                SelectedSlot.OnSelect();

                if (SelectedSlotIdx != SelectedSlot.GridIdx)
                {
                    SelectedSlotIdx = SelectedSlot.GridIdx;
                }
            }
        }

        public UnityEngine.UI.Scrollbar m_ScrollBar;
        
        public YGUISlotContent SelectedSlotContent
        {
            get { return SelectedSlot == null ? null : SelectedSlot.Content; }
        }

        /// <summary>
        /// The index of the selected slot in the <see cref="Slots"/> enumeration
        /// </summary>
        public int SelectedSlotIdx
        {
            get { return m_SelectedSlotIdx; }
            set
            {
                // Out-of-range values are ignored, so SelectPrevSlot at 0 and SelectNextSlot at
                // the last slot do nothing and do not wrap.
                if (value == SelectedSlotIdx ||
                    value < 0 || value >= m_Slots.Count ||
                    !m_SlotsSelectable)
                {
                    return;
                }

                m_SelectedSlotIdx = value;

                if (m_Slots[SelectedSlotIdx] != SelectedSlot)
                {
                    SelectedSlot = m_Slots[SelectedSlotIdx];
                }
            }
        }

        /// <summary>
        /// Invoked when the filtering occurs
        /// </summary>
        public virtual void SetFilter(string filterstr, Tag filterclass)
        {
            // The filter is upper-cased so comparison ignores case; an unchanged filter and class
            // return early.
            filterstr = filterstr.ToUpper();

            if (filterstr.Equals(m_ActiveFilter) && filterclass == m_ActiveClass)
            {
                return;
            }

            m_ActiveFilter = filterstr;
            m_ActiveClass = filterclass;
        }

        /// <summary>
        /// Returns the first empty slot in here, regardless of the range
        /// </summary>
        /// <returns>-1 if all slots are full</returns>
        public int GetFirstAvailableSlotIdx()
        {
            for (int i = 0; i < Slots.Count; i++)
            {
                // Immutable slots are skipped even when empty, so -1 can come back while empty
                // slots still exist.
                if (Slots[i].Content.IsEmpty && Slots[i].ContentImmutable == false)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Whether any of our filtering conditions is active for this filtering instance
        /// </summary>
        public bool AnyFilterActive
        {
            // The filter string is compared by value to the empty string, so both a cleared text
            // filter and an invalid class mean no filter.
            get { return (m_ActiveFilter != string.Empty || m_ActiveClass != Tag.Invalid); }
        }

        protected string m_ActiveFilter = string.Empty;
        protected Tag m_ActiveClass = Tag.Invalid;

        /// <summary>
        /// Whether we're currently active and displayed
        /// </summary>
        public bool IsActive
        {
            get { return m_IsActive; }
        }

        public bool GLGEnabled
        {
            get
            {
                var glg = GetComponent<GridLayoutGroup>();

                return glg ? glg.enabled : false;
            }
            set
            {
                var glg = GetComponent<GridLayoutGroup>();

                if (glg)
                {
                    glg.enabled = value;
                }
            }
        }

        /// <summary>
        /// Work out the index of the first cell that's not filled with dummy data
        /// </summary>
        /// <param name="firstEntryShownPerc">
        /// Fraction of scroll from start to end (scroll position normalized)
        /// </param>
        /// <param name="totalCount">
        /// Total number of entries in the list
        /// </param>
        /// <returns>
        /// The index of the cell with the first actual data entry
        /// </returns>
        protected int GetFirstEntryIdx(float firstEntryShownPerc, int totalCount)
        {
            int numberOfScrolls = -1;

            #region Work out number of possible scrolls

            // go through every line start; as long as the grid filled from that line can't show the rest,
            // that line is a further possible scroll position
            for (int i = 0; i < totalCount; i++)
            {
                // Line i is a scroll position while the window starting there cannot reach the
                // end. With 9 columns, 5 rows and 100 entries, lines 0 to 6 qualify, making 8
                // positions after the increment; with none qualifying (all fits) it ends at 0.
                if (i * m_SlotColumns + m_SlotColumns * m_SlotRows < totalCount)
                {
                    numberOfScrolls = i;
                }
                else
                {
                    break;
                }
            }

            numberOfScrolls++;

            #endregion

            // the number of scroll positions scaled by the given scroll (0..1), multiplied by
            // the number of our columns, yields the index of the entry we should first display; rounded to the
            // nearest line, as a stepped fraction (2/3 of 3 is 1.9999999) would else land a line short
            int indexOfFirstDataEntry = Mathf.RoundToInt(Mathf.Lerp(0f, numberOfScrolls, firstEntryShownPerc)) * m_SlotColumns;

            return indexOfFirstDataEntry;
        }

        #endregion
    }
}
