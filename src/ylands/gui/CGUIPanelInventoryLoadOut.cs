using System;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    /// <summary>
    /// Loadout setup screen with the item catalog plus inventory and equipment grids, only one of
    /// the two shown at a time.
    /// </summary>
    public class CGUIPanelInventoryLoadOut : CGUIPanel
    {
        #region nested types

        public enum ECurrPanel
        {
            NotDef          = 0,
            Inventory       = 1,
            Equipment       = 2
        }

        #endregion // nested types

        #region events

        /// <summary>
        /// Starts with an empty handler so invoking it never hits null; OnInit adds ChangeFilter.
        /// </summary>
        public event System.Action<string, Tag> OnFilterChanged = (str, cls) => {}; 

        #endregion // events

        #region exposed members
        /// <summary>
        /// Reference to the scene manager
        /// </summary>
        public CStarterScene m_SceneManager;
        /// <summary>
        /// Currently selected filter button
        /// </summary>
        private Button m_SelectedFilterButton;

        /// <summary>
        /// Button for the inventory panel
        /// </summary>
        public Button                   m_ButtonInv;
        /// <summary>
        /// Button for the equipment panel
        /// </summary>
        public Button                   m_ButtonEquip;
        /// <summary>
        /// Game object holding the inventory panel stuff
        /// </summary>
        public GameObject               m_InvPanel;
        /// <summary>
        /// Game object holding the equipment panel stuff
        /// </summary>
        public GameObject               m_EquipPanel;
        /// <summary>
        /// Slot grid for the catalog
        /// </summary>
        public YGUISlotGrid             m_CatalogGrid;
        /// <summary>
        /// Slot grid for the inventory
        /// </summary>
        public YGUISlotGrid             m_InvGrid;
        /// <summary>
        /// Slot grid for the equipment
        /// </summary>
        public YGUISlotGrid             m_EquipmentGrid;
        /// <summary>
        /// Search filed in the Catalog
        /// </summary>
        public InputField               m_SearchField;
        /// <summary>
        /// Filter All button (also a source button)
        /// </summary>
        public Button                   m_FilterButtonAll;
        /// <summary>
        /// Vertical scrollbar for the Catalog
        /// </summary>
        public Scrollbar                m_ItemGridScrollbar;

        /// <summary>
        /// Currently displayed inventory panel
        /// </summary>
        private ECurrPanel              m_CurrentPanel;
        /// <summary>
        /// Currently active filter string
        /// </summary>
        private string                  m_CurrentSortingStr;
        /// <summary>
        /// Currently active filter class
        /// </summary>
        private Tag                     m_CurrentSortingClass;
        /// <summary>
        /// Is the whole panel currently active?
        /// </summary>
        private bool                    m_IsActive;
        #endregion // exposed members

        protected override void OnInit()
        {
            base.OnInit();
            OnFilterChanged += (str, cls) => ChangeFilter(str, cls);
        }

        #region logic
        
        /// <summary>
        /// Show the panel
        /// </summary>
        void _Show()
        {
            if (m_IsActive)
                return;
            m_IsActive = true;

            if (CurrentPanel == ECurrPanel.NotDef)
            {
                CurrentPanel = ECurrPanel.Inventory;
            }

            // If the panel was initialised this frame, filling the grids is delayed by 0.05 s.
            // Invoke finds Populate by name, so renaming that method breaks this silently.
            if (InitedThisFrame)
                Invoke("Populate", 0.05f);
            else
                Populate();

            if (m_SelectedFilterButton == null)
            {
                ActiveFilterButton = m_FilterButtonAll;
            }
        }

        /// <summary>
        /// Hide the panel
        /// </summary>
        void _Hide()
        {
            if (!m_IsActive)
                return;
            m_IsActive = false;
            gameObject.SetActive(false);
        }


        
        /// <summary>
        /// Get access to the active loadout grid
        /// </summary>
        YGUISlotGrid ActiveLoadOutGrid
        {
            get
            {
                if (CurrentPanel == ECurrPanel.Inventory)
                    return m_InvGrid;
                return m_EquipmentGrid;
            }
        }

        /// <summary>
        /// Get/set the currently active filter button
        /// </summary>
        UnityEngine.UI.Button ActiveFilterButton
        {
            get { return m_SelectedFilterButton; }
            set
            {
                // Reselecting the same button does nothing, which keeps a second SetVisualState
                // call off it.
                if (m_SelectedFilterButton == value)
                    return;

                if (m_SelectedFilterButton != null)
                    YGUICategoryButtonColor.SetVisualState(m_SelectedFilterButton, false);

                m_SelectedFilterButton = value;

                // Passing null here reaches SetVisualState with a null button.
                YGUICategoryButtonColor.SetVisualState(m_SelectedFilterButton, true);
            }
        }

        #endregion

        #region Populator
        /// <summary>
        /// Populate whole content of the panel
        /// </summary>
        void Populate()
        {
            PopulateCatalog();

            RefreshLoadout();
        }

        /// <summary>
        /// Populate the Catalog with all items
        /// </summary>
        public void PopulateCatalog()
        {
            ((YGUISlotGridCatalog) m_CatalogGrid).FilterFlags = CatalogFilterFlags.WithItems;
            ((YGUISlotGrid) m_CatalogGrid).PopulateGrid();
        }

        public void PopulateInventory()
        {
            m_InvGrid.PopulateGrid();
        }

        public void PopulateEquip()
        {
            m_EquipmentGrid.PopulateGrid();
        }

        private void RefreshLoadout()
        {
            if (CurrentPanel == ECurrPanel.Inventory)
            	PopulateInventory();
            else
            	PopulateEquip();
        }
        private void HandleLoadOutChange()
        {
            RefreshLoadout();
        }

        /// <summary>
        /// Get/set the currently displayed inventory panel
        /// </summary>
        private ECurrPanel CurrentPanel
        {
            get { return m_CurrentPanel; }
            set
            {
                // The early return means a panel that is already shown is not refreshed; the
                // default NotDef never equals a real panel, so the first set always applies.
                if (value == m_CurrentPanel)
                    return;

                m_CurrentPanel = value;


                m_InvPanel.SetActive(CurrentPanel == ECurrPanel.Inventory);
                m_EquipPanel.SetActive(CurrentPanel == ECurrPanel.Equipment);

                YGUICategoryButtonColor.SetVisualState(m_ButtonEquip, CurrentPanel == ECurrPanel.Equipment);
                YGUICategoryButtonColor.SetVisualState(m_ButtonInv, CurrentPanel == ECurrPanel.Inventory);

                RefreshLoadout();
            }
        }

        #endregion

        #region event calls

        public void OnFilterButtonPressed(string filterName)
        {
            if (filterName.EndsWith("*"))
            {
                // A trailing "*" is stripped and underscores become spaces, so button names map to
                // tag names. Example: "Raw_food*" becomes "Raw food".
                filterName = filterName.Substring(0, filterName.Length - 1);
            }

            filterName = filterName.Replace("_", " ");

            var tag = Tag.FromName(filterName);
            m_CurrentSortingClass = tag;
            // Choosing a category clears the text search, so the two filters never stack from a
            // button press.
            m_CurrentSortingStr = string.Empty;
            m_SearchField.text = string.Empty;

            ((YGUISlotGridCatalog) m_CatalogGrid).FilterFlags = CatalogFilterFlags.WithItems;
            OnFilterChanged(m_CurrentSortingStr, m_CurrentSortingClass);
        }

        public void OnCategoryHilight(UnityEngine.UI.Button button)
        {
            ActiveFilterButton = button;
        }


        public void OnSearchFieldChange()
        {
            m_CurrentSortingStr = m_SearchField.text;

            ((YGUISlotGridCatalog) m_CatalogGrid).FilterFlags = CatalogFilterFlags.WithItems;
            OnFilterChanged(m_CurrentSortingStr, m_CurrentSortingClass);
        }

        /// <summary>
        /// Changes the filter for the Catalog
        /// </summary>
        /// <param name="str">The filter for entry names</param>
        /// <param name="cls">The filter for tags</param>
        void ChangeFilter(string str, Tag cls)
        {
            m_CatalogGrid.SetFilter(str, cls);
            m_CatalogGrid.PopulateGrid(1.0f - m_ItemGridScrollbar.value);
        }

        public void OnSearchFieldSubmit()
        {
        }

        public void RefreshItemGrid()
        {
            if (IsActive)
                ActiveLoadOutGrid.PopulateGrid();
        }

        /// <summary>
        /// Set the filter string for filtering entries by their name in the catalog and update the search field everywhere
        /// </summary>
        /// <param name="filter">The filter string for filtering entries by their name</param>
        public void SetFilterString(string filter)
        {
            m_CurrentSortingStr = filter;
            // The field gets an empty string for null, but m_CurrentSortingStr keeps the null.
            m_SearchField.text = filter ?? string.Empty;
        }

        public void OnCancelPressed()
        {
            OnDefaultCancel();
        }

        public void OnItemGridScrollbarChange()
        {
            ((YGUISlotGridCatalog) m_CatalogGrid).FilterFlags = CatalogFilterFlags.WithItems;
            m_CatalogGrid.PopulateGrid(1.0f - m_ItemGridScrollbar.value);
        }

        public void OnDonePressed(bool next = true)
        {
            OnDefaultCancel();
        }

        public void OnToggleInvPressed(bool next = true)
        {
            CurrentPanel = ECurrPanel.Inventory;
        }

        public void OnToggleEquipPressed(bool next = true)
        {
            CurrentPanel = ECurrPanel.Equipment;
        }

        public void OnStorePressed()
        {
        }

        /// <summary>
        /// Reset both the inventory grids to the saved state and update the GUI
        /// </summary>
        public void OnResetPressed()
        {
            Populate();
        }

        public void OnClearPressed()
        {
        }

        #endregion
    }
}
