namespace ylands.gui {
    using UnityEngine;
    using UnityEngine.UI;
    using ylands.cc;

    /// <summary>
    /// This is the main in-game menu panel.
    /// </summary>
    /// An important thing to keep in mind is that the server/host will still be running all
    /// the time when this menu is up. As a result, we should make sure that:
    /// - We don't disable any CGameState RPCs
    ///   (we don't want the server simulation to freeze while people are in the menu (particularly when playing multiplayer))
    /// - We don't call to CGameState.SetPlayerFrozen
    ///   (if we do this, we won't be able to move around during the session and it would also freeze often too)
    public class CGUIPanelIngMenuTop : CGUIPanel, InputSink {
        public Button m_ResumeButton;
        public Button m_ExitMMButton;
        public Button m_ExitDesktopButton;
        public Button m_RestartTestButton;
        public GameObject m_PlaytestButtons;
        public Button m_ScenarioSettingButton;
        public CGUIPanelFeedback m_FeedbackPanel;

        void Awake() {
        }

        void OnDestroy() {
        }

        void Start() {
        }

        void HandleAliveStateChange(bool alive) {
            if (!alive) {
                m_ResumeButton.interactable = false;
            }
        }

        protected override void OnOpenOrClose(bool open) {
            base.OnOpenOrClose(open);
            if (open) {
                m_InitialSelection = m_ResumeButton.gameObject;
                m_ScenarioSettingButton.interactable = !g.IsClient;
                m_PlaytestButtons.SetActive(g.GameState.Settings.mDebugSession);
                RefreshNavigationLinks();
            }
        }

        void RefreshNavigationLinks() {
            Navigation nav = m_ExitDesktopButton.navigation;

            if (g.GameState.Settings.mDebugSession) {
                nav.selectOnDown = m_RestartTestButton;
            } else {
                nav.selectOnDown = null;
            }
            m_ExitDesktopButton.navigation = nav;
        }

        public void OnOpenCodex() {
            g.PanelManager.ShowPanel(g.YCanvasGUI.CodexPanel);
        }

        public void OnOpenGameOverview() {
            g.Menu.EnablePanelGameOverview(true);
        }

        public void OnFeedbackPressed() {
            g.PanelManager.ShowPanel(m_FeedbackPanel);
        }

        public void OnResume() {
            g.PanelManager.GoBackInPanelSuccession();
        }

        public void OnConfigure() {
            CGUIPanelConfig cfgPanel = g.Menu.m_ConfigPanels.m_PanelMenuConfig;
            cfgPanel.StartConfiguration();
            g.PanelManager.ShowPanel(cfgPanel);
        }

        public void OnExitToMainMenu() {
            g.PanelManager.GoBackInPanelSuccession();
            if (g.IsScenarioEditorMode) {
                ShowSaveConfirmationPanel(returnToMenu: true);
            }
            else {
                CScene.Instance.ExitToMainMenu();
            }
        }

        public void OnReturnToEditor() {
            (CGameModeManager.Instance.PlayMode as DebugScenarioGamePlayMode).EndDebug();
        }

        public void OnRestartPlayTest() {
            (CGameModeManager.Instance.PlayMode as DebugScenarioGamePlayMode).RestartDebug();
        }

        public void OnExitToDesktop() {
            g.PanelManager.GoBackInPanelSuccession();
            if (g.IsScenarioEditorMode) {
                ShowSaveConfirmationPanel(returnToMenu: false);
            }
            else if (!Application.isWebPlayer) {
                CScene.Instance.ExitAsync(false, false);
            }
        }

        private void ShowSaveConfirmationPanel(bool returnToMenu) {
            g.YCanvasGUI.SaveConfirmationPanel.Init(returnToMenu); // Signal it to display a certain message.
            g.PanelManager.ShowPanel(g.YCanvasGUI.SaveConfirmationPanel);
        }

        bool InputSink.ProcessInput(FrameInput input) {
            return false;
        }

        bool InputSink.HasCursor {
            get { return true; }
        }

        void InputSink.OnFocusChange(InputSinkFocusChange change) { }
    }
}
