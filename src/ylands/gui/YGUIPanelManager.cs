using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ylands;

namespace ylands.gui
{
    public class YGUIPanelManager : CSingleton<YGUIPanelManager>, InputSink
    {

        /// <summary>
        /// The last element is the focused panel, as exposed by Current.
        /// </summary>
        List<CGUIPanel> m_PanelStack = new List<CGUIPanel>();
        /// <summary>
        /// For each top level from where user navigated into here.
        /// When last one closes it has to close completely.
        /// When some intermediate one closes it should step
        /// back in the succession.
        /// </summary>		
        List<CGUIPanel> m_PanelSuccessionList = new List<CGUIPanel>();

        private Coroutine _pendingPopSink = null;

        private void Awake()
        {
            SingletonInit(this);
        }

        private void OnDestroy()
        {
            SingletonDestroy();
        }
        
        /// <summary>
        /// Event triggered when the YGUI panel manager's first sub-panel was opened.
        /// </summary>
        public static Action OnFirstPanelOpened = () => {};

        /// <summary>
        /// Event triggered when all YGUI panels are closed.
        /// </summary>
        public static Action OnAllPanelsClosed = () => {};
        
        /// <summary>
        /// Pushes the YGUI panel system in front of all
        /// other input sinks (e.g. the game world focus sink).
        /// Should be done when the first panel of the system is shown.
        /// </summary>
        private void PushSink(CGUIPanel panel)
        {
            if (panel == null)
            {
                Debug.LogWarning("null input sink push");
                return;
            }

            // Current is read before the stack changes, so the first-panel event and the focus
            // hand-off see the old top.
            var previous = Current;

            // gui system starts to receive focus?
            if (previous == null)
            {
                OnFirstPanelOpened();
            }

            // we already received focus and are now locally changing panels?
            if (previous == panel)
            {
                return;
            }

            panel.EnteredFromPanel = previous;

            int i = m_PanelStack.IndexOf(panel);

            // panel is already opened?
            if (i != -1)
            {
                // bring to top
                m_PanelStack.Swap(i, m_PanelStack.Count - 1);
            }
            else
            {
                m_PanelStack.Add(panel);
            }            

            // Don't change the real focus stack if some other panel already has local focus
            if (previous != null)
            {
                previous.OnFocusLost();
            }
            // We have local focus but no root sink real focus?
            else if (g.InputFocus != null)
            {
                // Cancels a deferred pop from the last close, or it would pop the sink that is
                // about to be pushed again.
                if (_pendingPopSink != null)
                {
                    StopCoroutine(_pendingPopSink);
                }
                g.InputFocus.PushSink(this);
            }

            Current.OnFocusGained();
        }

        /// <summary>
        /// Pops the YGUI panel system from all input sinks.
        /// Should be done when the last panel is closed.
        /// </summary>
        private void PopSink(CGUIPanel panel)
        {
            if (panel == null)
            {
                Debug.LogWarning("invalid input sink pop (pop null sink)");
                return;
            }

            int i = m_PanelStack.IndexOf(panel);
            if (i == -1)
            {
                return;
            }

            var previous = Current;

            // Removing a non-top panel leaves Current the same, and the early return below skips
            // the focus callbacks.
            m_PanelStack.RemoveAt(i);
            RemovePanelFromSuccession(panel);

            // did not really change the top?
            if (previous == Current)
            {
                return;
            }

            previous.OnFocusLost();

            var current = Current;
            if (current != null)
            {
                Current.OnFocusGained();
            }

            // all YGUI panels closed?
            if (Current == null && g.InputFocus != null)
            {
                // When a focus system exists, OnAllPanelsClosed fires one frame later from the
                // coroutine.
                _pendingPopSink = StartCoroutine(PopSinkNextFrameCoro());
            }

            // all YGUI panels are closed?
            else if (Current == null)
            {
                OnAllPanelsClosed();
            }
        }

        /// <summary>
        /// Removes from the stack only, with no focus callbacks, no sink pop and no change to the
        /// succession list.
        /// </summary>
        public void ForceRemoveFromSink(CGUIPanel panel)
        {
            int i = m_PanelStack.IndexOf(panel);
            if (i != -1)
            {
                m_PanelStack.RemoveAt(i);
            }
        }

        private IEnumerator PopSinkNextFrameCoro()
        {
            // yield one frame so that Enter-key hit to close e.g. the console
            // will not be passed to other GUI elements that react on key inputs.
            yield return null;
            g.InputFocus.PopSink(this);
            OnAllPanelsClosed();
        }

        // Update is called once per frame
        void Update()
        {
            if (g.IsCleaningUp)
            {
                return;
            }

            // do not allow panel navigation while reordering palette items
            if (YGUISlotContent.ContentDragged)
            {
                return;
            }

            // check if there is no panel opened right now
            if (Current == null)
            {
                // Top-level menu keys are only checked while no panel is open, and an open panel
                // handles its own events instead.
                CheckForTopLevelPanelsOpened();
            }

            // a panel must have focus now then
            else
            {
                ProcessFocusedPanelEvents();
            }
        }

        private void CheckForTopLevelPanelsOpened()
        {
            if (CheckIngameMenuOpen() || CheckCodexOpen())
            {
                return;
            }
        }

        private bool CheckCodexOpen()
        {
            if (IsATPressed(ActionTrigger.TOGGLE_CODEX))
            {
                g.YCanvasGUI.m_Console.CancelConsoleInput();

                if (g.YCanvasGUI.CodexPanel.IsActive)
                {
                    g.PanelManager.GoBackInPanelSuccession();
                }
                else
                {
                    g.PanelManager.ShowPanel(g.YCanvasGUI.CodexPanel);
                }

                return true;
            }

            return false;
        }

        private bool CheckIngameMenuOpen()
        {
            if (g.Menu != null && !g.Menu.IsActive)
            {
                // main menu or ingame pause menu requested?
                if (IsATPressed(ActionTrigger.MAIN_MENU))
                {
                    g.YCanvasGUI.m_Console.CancelConsoleInput();
                    
                    // start menu
                    if (!g.IsScenarioEditorMode)
                    {
                        if (CCameraManager.Instance.activeCameraType == CCameraManager.ECameraType.Aiming)
                        {
                            CCameraManager.Instance.ToggleAimingCamera(false);
                        }

                        g.Menu.StoreScreenshotAndOpenTopIngameMenu();
                    }
                    // scenario editor back-to-edit-mode?
                    else 
                    {
                        if (CGameModeManager.Instance.HasPlayerControlMovement())
                        {
                            CGameModeManager.Instance.EditMode.SetEditorMode();
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        private void OnApplicationFocus(bool focusGained)
        {
            if (focusGained == false)
            {
                // fix GUI focus issue 
                if (g.YCanvasGUI && g.YCanvasGUI.TutorialHintPanel)
                {
                    if (Current == g.YCanvasGUI.TutorialHintPanel)
                    {
                        GoBackInPanelSuccession();
                    }
                }

                // open menu when the user clicked away from the game window
                if (g.IsGameReady && Current == null && !g.IsGameEditorMode && !g.IsScenarioEditorMode &&
                    !Screen.fullScreen)
                {
                    g.Menu.StoreScreenshotAndOpenTopIngameMenu();
                }

            }
        }


        public bool IsATPressed(ActionTrigger at)
        {
            if (CSingleton<CControls>.Instance == null)
            {
                return false;
            }

            CController controller = CSingleton<CControls>.Instance.ActiveController;
            // Assumes an active controller and a binding for the trigger whenever CControls
            // exists.
            BindingsBase binds = controller.BindingSet;

            Keybind kb = binds.Get(at);
            return kb.Primary.Key.GetDown() || kb.Secondary.Key.GetDown();
        }

        private void ProcessFocusedPanelEvents()
        {
            Current.ProcessEvents();
        }

        //
        // Public API
        //

        public void ShowPanel(CGUIPanel panel)
        {
            if (panel == null)
            {
                Debug.LogError("Trying to open null panel");
                return;
            }

            PushSink(panel);
            AddPanelToSuccession(panel);
        }

        public void CloseAllPanels()
        {
            // Always hides index 0, because HidePanel removes it and the loop ends only when the
            // stack is empty.
            while (m_PanelStack.Count > 0)
            {
                HidePanel(m_PanelStack[0]);
            }
        }

        public void HidePanel(CGUIPanel panel)
        {
            PopSink(panel);

            if (PreviousPanel == panel)
            {
                ClearPreviousPanel();
            }
        }

        /// <summary>
        /// Closes the top panel, then reopens the most recent succession entry. Hiding the top may
        /// already have removed it from succession, so the one below is what gets shown.
        /// </summary>
        public void GoBackInPanelSuccession()
        {
            if (Current != null)
            {
                HidePanel(Current);
            }

            if (m_PanelSuccessionList.Count > 0)
            {
                // The entry is removed before ShowPanel, so AddPanelToSuccession re-adds it
                // without triggering the duplicate-last check.
                var prev = PreviousPanel;
                ClearPreviousPanel();
                ShowPanel(prev);
            }
        }

        /// <summary>
        /// Removes only the first occurrence, and also pulls the panel out of the stack without
        /// focus callbacks.
        /// </summary>
        public void RemovePanelFromSuccession(CGUIPanel panel)
        {
            if (m_PanelSuccessionList.Contains(panel))
            {
                m_PanelSuccessionList.Remove(panel);

                int i = m_PanelStack.IndexOf(panel);
                if (i >= 0)
                {
                    m_PanelStack.RemoveAt(i);
                }
            }
        }

        public void AddPanelToSuccession(CGUIPanel panel)
        {
            // Only a repeat of the last entry is refused. The same panel deeper in the list can be
            // added again.
            if (PreviousPanel == panel)
            {
                Debug.LogError("Panel already stored as last one");
                return;
            }

            if (!panel.DontStoreInSuccList)
            {
                m_PanelSuccessionList.Add(panel);
            }
        }

        public void ClearPreviousPanel()
        {
            if (m_PanelSuccessionList.Count > 0)
            {
                RemovePanelFromSuccession(m_PanelSuccessionList[m_PanelSuccessionList.Count - 1]);
            }
        }

        public CGUIPanel PreviousPanel
        {
            get
            {
                return m_PanelSuccessionList.Count > 0 ? m_PanelSuccessionList[m_PanelSuccessionList.Count - 1] : null;
            }
        }

        public CGUIPanel Current
        {
            get
            {
                // Null when empty, which the focus logic treats as "no GUI has focus".
                return m_PanelStack.Count > 0 ? m_PanelStack.Back() : null;
            }
        }

        public bool AnyPanelActive
        {
            get
            {
                return Current != null;
            }
        }

        public bool HasFocus(CGUIPanel panel)
        {
            return Current == panel;
        }

        bool InputSink.ProcessInput(FrameInput input)
        {
            return false;
        }

        bool InputSink.HasCursor
        {
            get
            {
                // Reports a cursor, so the focus system shows the cursor while any panel is open.
                return true;
            }
        }

        void InputSink.OnFocusChange(InputSinkFocusChange change)
        {
        }

    }
}
