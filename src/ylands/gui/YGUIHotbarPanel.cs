namespace ylands.gui {
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Panel wrapper around a hotbar grid. It has no selection settle delay and passes selection
    /// straight to the grid.
    /// </summary>
    public class YGUIHotbarPanel : CSingleton<YGUIHotbarPanel> {
        // Serialized.
        public YGUISlotGridHotbar m_HotbarGridPlayMode; // Playmode star bar template selector.
        public YGUISlotGridHotbar m_HotbarGridCreativeMode; // Contents to fill with.
        
        // Use this for initialization.
        void Start() {
            LocalCallbacks.OnPlayerChange += HandleAvatarChange;
        }
        
        /// <summary>
        /// Initialize hotbar.
        /// </summary>
        public void Init(bool hideWhenDone=true) {
            // Both grids are turned off, then the one returned by HotbarGrid is turned back on.
            // Because HotbarGrid returns the play-mode grid, the creative grid stays off.
            base.SingletonInit(this, true, true);
            
            m_HotbarGridPlayMode.gameObject.SetActive(false);
            m_HotbarGridCreativeMode.gameObject.SetActive(false);
            HotbarGrid.gameObject.SetActive(true);
            
            // Visible while in play mode.
            gameObject.SetActive(true);
            if (hideWhenDone) {
                // The panel shows for one frame during setup and is then turned off.
                StartCoroutine(DeactivateDelayed());
            }
        }
        
        IEnumerator DeactivateDelayed() {
            yield return null;
            gameObject.SetActive(false);
        }

        private void OnDestroy() {
            LocalCallbacks.OnPlayerChange -= HandleAvatarChange;
            base.SingletonDestroy();
        }

        private void HandleAvatarChange(Player oldPlayer, Player newPlayer) {
            // The grid is refilled on any player change, including a change to a null player.
            HotbarGrid.PopulateGrid();
        }
        
        /// <summary>
        /// Select the next slot in the hotbar.
        /// </summary>
        public void SelectNextSlot() {
            HotbarGrid.SelectNextSlot();
        }

        /// <summary>
        /// Select the prev slot in the hotbar.
        /// </summary>
        public void SelectPrevSlot() {
            HotbarGrid.SelectPrevSlot();
        }
        
        /// <summary>
        /// Sets the selected slot in the hotbar.
        /// </summary>
        public void SelectSlotIdx(int idx) {
            // idx is a grid slot index, not a hotbar index. Grid slot 0 is the bin slot, so hotbar
            // index i is grid slot i + 1.
            HotbarGrid.SelectedSlotIdx = idx;
        }
        
        /// <summary>
        /// Gets the hotbar grid.
        /// </summary>
        public YGUISlotGridHotbar HotbarGrid {
            get { return (m_HotbarGridPlayMode); }
        }
        
        /// <summary>
        /// Gets the content of the hotbar slots.
        /// </summary>
        public YGUISlotContent SelectedSlotContent {
            get { return (HotbarGrid.SelectedSlotContent); }
        }
    }
}
