/*
 * Shows tutorial hints in response to gameplay events. InitCallbacks attaches handlers to
 * inventory adds, panel toggles and player changes, and each handler calls a ShowHint overload
 * with a hint name such as "ItemPicked". The name-based overloads ask TutorialHintEntryProcessor
 * for matching entries, mark the first one read and point the codex panel at its topic. The entry
 * overload instead queues the entry, and _ShowHints opens the codex panel. m_Showing, also kept by
 * OnOpenOrClose, blocks new hints while it is true, and OnDestroy removes every handler that
 * InitCallbacks and OnPlayerChanged added.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ylands.tutorialHints;

namespace ylands.gui
{
    public class CGUIPanelTutorialHint : CGUIPanel
    {

        /// <summary>
        /// Entry currently on display, taken from the front of m_HintsToShow by _ShowHints.
        /// </summary>
        TutorialHintEntry m_HintToShow;
        public Text m_NameText;
        public Text m_HintText;
        public GameObject m_PrevButton;
        public GameObject m_NextButton;
        public GameObject m_CloseButton;
        public Toggle m_ShowToggle;

        CGUIPanel m_ParentPanel;
        bool m_Showing;

        /// <summary>
        /// The focus subscription needs a player, so it is added once, on the first non-null
        /// player change; the HP subscription follows each player change.
        /// </summary>
        bool m_DelayedCallbacksSet = false;
        /// <summary>
        /// Pending entries: the entry overload of ShowHint appends to this list, while the name
        /// overload replaces it outright with the processor's lookup result.
        /// </summary>
        List<TutorialHintEntry> m_HintsToShow;

        /// <summary>
        /// Only static events are wired here; the focus and HP handlers need a player, so
        /// OnPlayerChanged attaches them later.
        /// </summary>
        public void InitCallbacks()
        {
            LocalOnly<WuInventoryAdd>.Subscriptions += OnInvItemAdded;
            YGUICanvas.OnCharPanelToggled += OnInventoryToggled;
            YGUICanvas.OnCrafingPanelToggled += OnCraftingToggled;
            YGUICanvas.OnCatalogPanelToggled += OnCatalogToggled;
            YGUICanvas.OnFeedbackPanelToggled += OnFeedbackToggled;


            LocalCallbacks.OnPlayerChange += OnPlayerChanged;
        }

        void OnDestroy()
        {
            LocalOnly<WuInventoryAdd>.Subscriptions -= OnInvItemAdded;
            YGUICanvas.OnCharPanelToggled -= OnInventoryToggled;
            YGUICanvas.OnCrafingPanelToggled -= OnCraftingToggled;
            YGUICanvas.OnCatalogPanelToggled -= OnCatalogToggled;
            YGUICanvas.OnFeedbackPanelToggled -= OnFeedbackToggled;
            LocalCallbacks.OnPlayerChange -= OnPlayerChanged;
            // The HP handler moves with each player change, so it is removed from the current player.
            if (g.Player != null)
                g.Player.Callbacks.OnHpChanged -= OnHPChanged;

            // The focus handler was only added if a non-null player ever arrived, as recorded in
            // m_DelayedCallbacksSet.
            g.Focusables.OnFocusChanged -= HandleFocusChanged;
        }

        
        /// <summary>
        /// While m_Showing is true the entry is ignored, not queued, so hints arriving during
        /// display are dropped; otherwise it is appended and _ShowHints shows the head of the list.
        /// </summary>
        public void ShowHint(TutorialHintEntry entry)
        {
            if (m_Showing)
                return;

            if (m_HintsToShow == null)
                m_HintsToShow = new List<TutorialHintEntry>();

            m_HintsToShow.Add(entry);
            _ShowHints();
        }

        /// <summary>
        /// Without a prototype this falls back to the name-only overload, so the lookup runs with a
        /// default AssetID and an empty entity name.
        /// </summary>
        public void ShowHint(string nameId, ItemPrototype proto)
        {
            if (proto == null)
                ShowHint(nameId);
            else
                ShowHint(nameId, proto.ID, proto.Name);
        }

        public void ShowHint(string nameId, EntityPrototype proto)
        {
            if (proto == null)
                ShowHint(nameId);
            else
                ShowHint(nameId, proto.ID, proto.Name);
        }
        public void ShowHint(string nameId)
        {
            ShowHint(nameId, default(AssetID), string.Empty);
        }
        /// <summary>
        /// Gated in order by CvarShowTutHints, the editor-mode check and m_Showing. The lookup
        /// result replaces the pending list, and only its first entry is marked read and has its
        /// CodexTopicId selected in the codex panel; this path does not call _ShowHints.
        /// </summary>
        public void ShowHint(string nameId, AssetID entityPrototypeAssetId, string entityName)
        {
            if (!CvarShowTutHints.Value || !CanShowHints())
            {
                return;
            }

            if (m_Showing)
                return;

            

            m_HintsToShow = TutorialHintEntryProcessor.GetHintEntry(nameId, entityPrototypeAssetId, entityName);

            if (m_HintsToShow.Count > 0)
            {
                m_HintsToShow[0].MarkAsRead();
                g.YCanvasGUI.CodexPanel.SetActiveTopic(m_HintsToShow[0].CodexTopicId);
            }
        }

        /// <summary>
        /// Does nothing on a null or empty list; otherwise pops the first entry, opens the codex
        /// panel through the panel manager, sets m_Showing and marks the entry read.
        /// </summary>
        void _ShowHints()
        {
            if (m_HintsToShow != null && m_HintsToShow.Count > 0)
            {
                m_HintToShow = m_HintsToShow[0];
                m_HintsToShow.RemoveAt(0);

                g.PanelManager.ShowPanel(g.YCanvasGUI.CodexPanel);

                m_Showing = true;
                m_HintToShow.MarkAsRead();
            }
        }

        /// <summary>
        /// Hints are suppressed in both the game editor and the scenario editor.
        /// </summary>
        bool CanShowHints()
        {
            if (g.IsGameEditorMode)
                return false;
            if(g.IsScenarioEditorMode)
                return false;

            return true;
        }

        protected override void OnOpenOrClose(bool open)
        {
            // m_Showing is also set by _ShowHints, so when it is already true an open request
            // returns here without running the base handling or the upscale.
            if (m_Showing == open)
                return;

            m_Showing = open;
            base.OnOpenOrClose(open);

            if (open)
            {
                YGuiUtility.UpscaleGUIForLargerResolutions(transform, 1.5f);
            }
        }


        #region CALLBACKS
        /// <summary>
        /// The first non-null player also attaches the focus handler, once. The HP handler is moved
        /// from the old player to the new one, so only the current player's HP changes reach
        /// OnHPChanged.
        /// </summary>
        void OnPlayerChanged(Player oldPlayer, Player newPlayer)
        {
            if (!m_DelayedCallbacksSet && newPlayer != null)
            {
                m_DelayedCallbacksSet = true;
                g.Focusables.OnFocusChanged += HandleFocusChanged;
            }

            if (oldPlayer != null)
                oldPlayer.Callbacks.OnHpChanged -= OnHPChanged;
            if (newPlayer != null)
                newPlayer.Callbacks.OnHpChanged += OnHPChanged;

        }

        void OnInvItemAdded(WuInventoryAdd wu)
        {
            // Items whose prototype ID equals AssetID 2541 produce no hint.
            if (wu.AddedItem.Prototype.ID == new AssetID(2541))
                return;

            ShowHint("ItemPicked", wu.AddedItem.Prototype);
            // After the pick-up hint, possession-based hints are re-checked by the processor.
            TutorialHintEntryProcessor.CheckItemPossessedHints();
        }

        void OnInventoryToggled(bool opened)
        {
            // Unlike the crafting and catalog panels, this hint goes through
            // YCanvasGUI.ShowHintDelayed rather than ShowHint.
            if (opened)
                g.YCanvasGUI.ShowHintDelayed("OpenCharPanel");
        }


        void OnCraftingToggled(bool opened)
        {
            if (opened)
                ShowHint("OpenCraftingPanel");
        }

        void OnCatalogToggled(bool opened)
        {
            if (opened)
                ShowHint("OpenCatalogPanel");
        }

        void OnFeedbackToggled(bool opened)
        {
        }


        /// <summary>
        /// The player argument is not read; every HP change of the current player requests the same
        /// "PlayerHit" hint.
        /// </summary>
        void OnHPChanged(Player player)
        {
            ShowHint("PlayerHit");
        }



        void HandleFocusChanged(Focusable focus)
        {
            // Only a non-empty focus whose entity has a prototype produces a hint, and the
            // prototype's ID and name feed the lookup.
            if (!focus.IsEmpty && focus.Entity != null && focus.Entity.Prototype != null)
                ShowHint("ItemFocused", focus.Entity.Prototype);
        }
        #endregion
    }

}
