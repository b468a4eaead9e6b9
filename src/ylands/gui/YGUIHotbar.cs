namespace ylands.gui {
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections;
    using System.Collections.Generic;
    using System;

    /// <summary>
    /// Mirrors the local player's hotbar into the play-mode slot grid. Grid slot 0 is the bin slot,
    /// so hotbar index i lives at grid slot i + 1 and selection index -1 means the bin.
    /// </summary>
    public class YGUIHotbar : CSingleton<YGUIHotbar> {
        // Serialized.
        public YGUISlotGridHotbar m_HotbarGridPlayMode; // Playmode star bar item selector.
        public Text[] m_KeyNames;

        public event Action OnAnySlotContentChanged = () => { };

        private Player _player;

        private bool _activeSet = true;

        /// <summary>
        /// Seconds a non-instant selection request waits before it is sent to the game, so fast
        /// scrolling sends only the slot it stops on.
        /// </summary>
        private const float kHotbarRequestSettlePeriod = 0.15f;
        /// <summary>
        /// Pending selection, in hotbar indices (-1 to 8). It stays set after the command is sent
        /// and is cleared when the game reports the same index back, or by Update when the game
        /// already holds it or the index is fixed.
        /// </summary>
        private int? _hotbarSlotIndexRequested;
        private float _tCommitHotbarRequest;
        /// <summary>
        /// Frame of the last request. It is used only to log a second request made in the same
        /// frame.
        /// </summary>
        private int _lastSetFrame;

        private bool _hiddenMode;

        private void Start() {
            LocalOnly<WuItemCountChange>.Subscriptions += OnItemCountChanged;
            // Handlers that read _player assume a player is set before these events arrive.
            LocalOnly<WuHotbarSlotChange>.Subscriptions += (a) => {
                HandleSlotChange(a.Index, _player.GetHotbarSlot(a.Index));
            };
            LocalOnly<WuBreakItem>.Subscriptions += a => {
                RefreshAssociatedHotbarSlot(_player.World.GetItem(a.ItemId));
            };
            LocalOnly<WuReloadGun>.Subscriptions += (_) => OnReload();
            LocalOnly<WuInventoryRemove>.Subscriptions += (_) => OnReload();
            LocalCallbacks.OnPlayerItemColorChange += RefreshAssociatedHotbarSlot;
            CControls.OnControllerTypeChanged += HandleControllerChange;
            LocalOnly<WuHotbarActiveIndexChange>.Subscriptions += a => {
                // While a request is pending, game reports of other indices are ignored, so the
                // grid does not snap back to the old slot before the request lands. The matching
                // report ends the request.
                if (_hotbarSlotIndexRequested.HasValue) {
                    if (_hotbarSlotIndexRequested.Value == a.Index) {
                        _hotbarSlotIndexRequested = null;
                    } else {
                        return;
                    }
                }
                m_HotbarGridPlayMode.SelectedSlotIdx = a.Index + 1;
            };
            // On leaving a loading screen, the bar stays hidden in the scenario editor.
            CSingleton<YGUILoadingScreen>.Instance.OnLoadingScreenVisibilityChanged += (visible) => {
                gameObject.SetActive(!visible && !g.IsScenarioEditorMode);
            };

            LocalCallbacks.OnPlayerChange += OnPlayerChanged;
            // Runs once with the current player so the grid is filled without waiting for a change
            // event.
            OnPlayerChanged(null, g.Player);
            StartCoroutine(InitialKeyNamesRefresh());
        }

        private void OnPlayerChanged(Player oldPlayer, Player newPlayer) {
            _player = newPlayer;

            if (oldPlayer != null) {
                oldPlayer.Callbacks.OnRangedRelease -= OnRagnedWeaponShot;
                oldPlayer.Callbacks.OnActiveHotbarSlotChange -= OnReload;
            }

            if (newPlayer != null) {
                // Removing the handler first keeps it attached only once when the player changes
                // several times.
                CSingleton<HotbarRecipeAvailability>.Instance.OnRecipeCraftOptionUpdated -= UpdateRecipeCounts;
                CSingleton<HotbarRecipeAvailability>.Instance.OnRecipeCraftOptionUpdated += UpdateRecipeCounts;

                // Only the 9 hotbar slots (0 to 8) are mirrored.
                for (int i = 0; i < 9; i++) {
                    HandleSlotChange(i, newPlayer.GetHotbarSlot(i));
                }
                HotbarGrid.SelectedSlotIdx = newPlayer.GetActiveHotbarSlotIndex() + 1;

                // These handlers are removed from the previous player above.
                newPlayer.Callbacks.OnRangedRelease += OnRagnedWeaponShot;

                newPlayer.Callbacks.OnActiveHotbarSlotChange += OnReload;
            }
        }

        /// <summary>
	    /// Returns the first hotbar slot index that matches the given item. Returns -1 if none matched.
	    /// </summary>
	    public int GetHotbarSlotIdxForItem(Item item) {
            for (int i = 0; i < 9; ++i) {
                if (_player.GetHotbarSlot(i).Data == item) {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
	    /// Force hotbar slot with the given item to reinitialize. Used when item color changes and the slot
	    /// contains a static non recolorable picture of the item that needs to be updated.
	    /// </summary>
	    private void RefreshAssociatedHotbarSlot(Item item) {
            for (int i = 0; i < 9; ++i) {
                if (_player.GetHotbarSlot(i).Data == item) {
                    HandleSlotChange(i, _player.GetHotbarSlot(i));
                }
            }
        }

        /// <summary>
        /// Same as the overload above, with noAnim passed on to the slot content.
        /// </summary>
        private void RefreshAssociatedHotbarSlot(Item item, bool noAnim) {
            for (int i = 0; i < 9; ++i) {
                if (_player.GetHotbarSlot(i).Data == item) {
                    HandleSlotChange(i, _player.GetHotbarSlot(i), noAnim);
                }
            }
        }

        private void OnEnable() {
            // Selection events may be missed while inactive, so the grid is resynced from the
            // player when shown again.
            if (_player != null) {
                m_HotbarGridPlayMode.SelectedSlotIdx = _player.GetActiveHotbarSlotIndex() + 1;
            }
        }

        private void Update() {
            // Once the settle time passes, the request is sent only if the game still differs. The
            // deadline then moves on by one settle period, so the command is sent again every 0.15
            // s until the game confirms the index. When the game already holds the index, or
            // HotbarIndexFixed is set, the request is dropped and the grid resynced.
            if (_player != null
                && _hotbarSlotIndexRequested.HasValue
                && _tCommitHotbarRequest < Time.realtimeSinceStartup) {
                if (!_player.HotbarIndexFixed
                    && _player.GetActiveHotbarSlotIndex() != _hotbarSlotIndexRequested.Value) {
                    CmdHotbarActivate.Fire_Slot(_hotbarSlotIndexRequested.Value);
                    _tCommitHotbarRequest += kHotbarRequestSettlePeriod;
                } else {
                    _hotbarSlotIndexRequested = null;
                    m_HotbarGridPlayMode.SelectedSlotIdx = _player.GetActiveHotbarSlotIndex() + 1;
                }
            }
        }

        public void RequestActivateHotbarSlotIndex(int index, bool bInstant) {
            // -1 selects the bin slot and 8 is the last hotbar slot. Example: scrolling past slot
            // 8 gives 9, which is clamped back to 8, so scrolling does not wrap.
            index = Mathf.Clamp(index, -1, 8);
            // The deadline is reset only for a new index, so repeating the same request does not
            // push the send time back.
            if (!_hotbarSlotIndexRequested.HasValue || _hotbarSlotIndexRequested.Value != index) {
                _tCommitHotbarRequest = Time.realtimeSinceStartup + (bInstant ? 0 : kHotbarRequestSettlePeriod);
            }
            _hotbarSlotIndexRequested = index;
            if (_lastSetFrame == Time.frameCount) {
                Debug.LogFormat("Double set hotbar slot index on frame {0} prev trace:\n{1}", _lastSetFrame, _lastSetFrame);
            }
            _lastSetFrame = Time.frameCount;
            // The grid updates at once, before the game confirms the change.
            HotbarGrid.SelectedSlotIdx = index + 1;
        }

        /// <summary>
        /// Return the index of the currently selected slot or -1 if none is selected.
        /// </summary>
        public int CurrentlySelectedSlotIndex {
            get { return m_HotbarGridPlayMode.SelectedSlotIdx - 1; }
        }

        /// <summary>
        /// Initialize hotbar.
        /// </summary>
        public void Init(bool hideWhenDone = true) {
            // With hideWhenDone, the bar is active for one frame and then turned off by
            // DeactivateDelayed.
            base.SingletonInit(this, true, true);

            m_HotbarGridPlayMode.gameObject.SetActive(false);
            HotbarGrid.gameObject.SetActive(true);

            // Visible while in play mode.
            gameObject.SetActive(true);
            if (hideWhenDone) {
                StartCoroutine(DeactivateDelayed());
            }
        }

        IEnumerator DeactivateDelayed() {
            yield return null;
            gameObject.SetActive(false);
        }

        private void OnDestroy() {
            base.SingletonDestroy();
        }

        private IEnumerator InitialKeyNamesRefresh() {
            // Waits until keybindings are loaded before labels can be built from them.
            while (Keybindings.CurrentBindings == null)
                yield return null;

            RefreshKeyNames();
        }

        void HandleControllerChange() {
            RefreshKeyNames();
        }

        public void RefreshKeyNames() {
            // Labels need at least 10 entries for keyboard. For gamepad, all labels are cleared
            // and null entries are skipped.
            if (!g.GamepadActive) {
                m_KeyNames[0].text = Keybindings.StrRep(ActionTrigger.ACTIVATE_HOTBAR_SLOT_1);
                m_KeyNames[1].text = Keybindings.StrRep(ActionTrigger.ACTIVATE_HOTBAR_SLOT_2);
                m_KeyNames[2].text = Keybindings.StrRep(ActionTrigger.ACTIVATE_HOTBAR_SLOT_3);
                m_KeyNames[3].text = Keybindings.StrRep(ActionTrigger.ACTIVATE_HOTBAR_SLOT_4);
                m_KeyNames[4].text = Keybindings.StrRep(ActionTrigger.ACTIVATE_HOTBAR_SLOT_5);
                m_KeyNames[5].text = Keybindings.StrRep(ActionTrigger.ACTIVATE_HOTBAR_SLOT_6);
                m_KeyNames[6].text = Keybindings.StrRep(ActionTrigger.ACTIVATE_HOTBAR_SLOT_7);
                m_KeyNames[7].text = Keybindings.StrRep(ActionTrigger.ACTIVATE_HOTBAR_SLOT_8);
                m_KeyNames[8].text = Keybindings.StrRep(ActionTrigger.ACTIVATE_HOTBAR_SLOT_9);
                m_KeyNames[9].text = Keybindings.StrRep(ActionTrigger.ACTIVATE_HOTBAR_SLOT_10);
            } else {
                foreach (Text t in m_KeyNames) {
                    if (t != null) {
                        t.text = string.Empty;
                    }
                }
            }
        }

        private void HandleSlotChange(int index, HotbarSlotData data, bool noAnim = false) {
            // Ammo is checked before the content changes. When ammo goes in, the counts on ranged
            // weapons are refreshed, because their displayed ammo depends on it.
            bool isAmmo = data.Type == HotbarSlotContentType.ITEM && data.Item != null && data.Item.Entity.Prototype.GetFacet<AmmoFacet>() != null;
            GetContentForSlot(index).OnContentChanged(data, noAnim);
            // Raised for every slot update, including updates that only refresh the same content.
            OnAnySlotContentChanged();
            if (isAmmo) {
                OnReload();
            }
        }

        private YGUISlotContentHotbarBase GetContentForSlot(int index) {
            // NOTE: We index + 1 here because the slots support cursor navigation from -1 to amountOfSlots,
            // which allows the navigation into the bin slot.
            return (YGUISlotContentHotbarBase)HotbarGrid.Slots[index + 1].Content;
        }

        /// <summary>
        /// Select the next slot in the hotbar.
        /// </summary>
        public void SelectNextSlot() {
            if (IsVisible) {
                RequestActivateHotbarSlotIndex(CurrentlySelectedSlotIndex + 1, false);
            }
        }

        /// <summary>
        /// Select the prev slot in the hotbar.
        /// </summary>
        public void SelectPrevSlot() {
            if (IsVisible) {
                RequestActivateHotbarSlotIndex(CurrentlySelectedSlotIndex - 1, false);
            }
        }

        /// <summary>
        /// Gets the hotbar grid.
        /// </summary>
        public YGUISlotGridHotbar HotbarGrid {
            get { return (m_HotbarGridPlayMode); }
        }
        /// <summary>
        /// Hotbar contents for items. Hotbar weapon ammo count requires callbacks for reload and also for hitting a player with it because of die reasons.
        /// </summary>
        /// <param name="rwm">Rwm.</param>
        private void OnRagnedWeaponShot(RangedWeaponModule rwm) {
            if (rwm == null) {
                return;
            }

            Item item = rwm.Entity.GetModule<Item>();
            if (item != null) {
                RefreshAssociatedHotbarSlot(item, true);
            }
        }

        /// <summary>
        /// Hotbar contents for items. Hotbar weapon ammo count requires callbacks for reload and also for hitting a player with it because of die reasons.
        /// </summary>
        public void OnReload() {
            List<YGUISlot> slots = HotbarGrid.Slots;
            for (int i = 0; i < slots.Count; i++) {
                YGUISlotContentHotbarPM content = slots[i].Content as YGUISlotContentHotbarPM;
                if (content != null) {
                    if (content.HotbarData.Type == HotbarSlotContentType.ITEM) {
                        if (content.HotbarData.Item.Entity.Prototype.GetFacet<RangedWeaponFacet>() != null) {
                            content.RefreshContentCount();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the hotbar slot contents for item count changes (stacking or weapon ammo).
        /// </summary>
        /// <param name="item">Item.</param>
        private void HandleItemCountChanged(Item item) {
            // Only items stored in this player's storage affect the hotbar.
            if (item.Object.Storage == _player) {
                IList<YGUISlotContentHotbarBase> items = GetHotbarContentsWithItem(item);
                foreach (YGUISlotContentHotbarBase content in items) {
                    content.ShowItemPopAnimation(true);
                    (content as YGUISlotContentHotbarPM).RefreshContentCount();
                }

                // Hotbar contents for items. Hotbar weapon ammo count requires callbacks for reload and also for hitting a player with it because of die reasons.
                if (item.Entity.Prototype.GetFacet<AmmoFacet>() != null) {
                    OnReload();
                }
            }
        }

        private void OnItemCountChanged(WuItemCountChange wicc) {
            HandleItemCountChanged(wicc.Item);
        }

        private void UpdateRecipeCounts() {
            List<YGUISlot> slots = HotbarGrid.Slots;
            for (int i = 0; i < slots.Count; i++) {
                YGUISlotContentHotbarPM content = slots[i].Content as YGUISlotContentHotbarPM;
                if (content != null) {
                    if (content.HotbarData.Type == HotbarSlotContentType.RECIPE) {
                        content.RefreshContentCount();
                    }
                }
            }
        }

        private IList<YGUISlotContentHotbarBase> GetHotbarContentsWithItem(Item item) {
            List<YGUISlotContentHotbarBase> contents = new List<YGUISlotContentHotbarBase>();

            IList<int> indices = _player.FindHotbarIndicesOf(item);
            if (indices.Count > 0) {
                foreach (int i in indices) {
                    // Negative indices from the player are skipped. Hotbar index i maps to grid
                    // slot i + 1.
                    if (i >= 0) {
                        contents.Add(HotbarGrid.Slots[i + 1].Content as YGUISlotContentHotbarBase);
                    }
                }
            }

            return contents;
        }

        private YGUISlotContentHotbarBase GetHotbarContentWithItem(Item item) {
            int index = _player.FindHotbarIndexOf(item);

            if (index >= 0) {
                return HotbarGrid.Slots[index + 1].Content as YGUISlotContentHotbarBase;
            }

            return null;
        }

        public void SetDynamicSlotContent(HotbarSlotData data, bool bAlsoActivate = false) {
            // 8 is static, assuming that dynamic slot is always last, and static always first
            // Make sure this is still true when doing assignments, or else refactor static/dynamic out into diffrent functions.
            CmdHotbarSet.Fire(data, 8, false, bAlsoActivate);
        }

        /// <summary>
        /// Gets the content of the hotbar slots.
        /// </summary>
        public YGUISlotContent SelectedSlotContent {
            get { return (HotbarGrid.SelectedSlotContent); }
        }

        /// <summary>
        /// Causes the selected hotbar slot content to do a OnSlotSelect call.
        /// </summary>
        public void ReactivateSelectedHotbarSlot(bool delayed = true) {
            if (delayed) {
                // Started by name so it can also be stopped by name. It waits one frame and skips
                // reselecting while the item preview panel is open.
                StartCoroutine("ReactivateSelectedHotbarSlotDel");
            } else if (SelectedSlotContent != null) {
                SelectedSlotContent.OnSlotSelect();
            }
        }

        IEnumerator ReactivateSelectedHotbarSlotDel() {
            yield return null;
            if (!g.YCanvasGUI.ItemPreviewPanel.IsActive) {
                ReactivateSelectedHotbarSlot(false);
            }
        }

        public bool IsVisible {
            get { return gameObject.activeInHierarchy; }
        }

        public void SetVisible(bool active) {
            _activeSet = active;
            // A forced hide overrides the requested visibility, but the request is kept in
            // _activeSet so it comes back when ForceHidden is cleared.
            active &= !ForceHidden;
            gameObject.SetActive(active);
        }

        public bool ForceHidden {
            get { return _hiddenMode; }
            set {
                _hiddenMode = value;
                SetVisible(_activeSet);
            }
        }

        public string GetRepName(KeyCode code) {
            if (code == KeyCode.None) {
                // Unbound keys give a single space.
                return " ";
            } else {
                return Enum.GetName(typeof(KeyCode), code);
            }
        }
    }
}
