/*
 * Asks whether to save before leaving the game, the editor or the Turtle Builder, and carries out
 * the chosen path. One Init overload stores cancel, save and don't-save callbacks and can keep the
 * player in the scene. The other overload clears the callbacks and chooses whether leaving goes to
 * the main menu. Saving runs as a coroutine on the panel manager, and while the panel is open it
 * listens to save events; once the save path has set m_LeaveGameOnSaveDone, a completed save also
 * calls LeaveScene. Each callback clears all three after it runs, so at most one fires per Init.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace ylands.gui
{
    // Note: This panel is used not only for Turtle Builder, but for leaving the game or the editor, too
    public class CGUIPanelSaveConfirmation : CGUIPanel, InputSink
    {
        /// <summary>
        /// Set once save-and-leave has begun; HandleSaveComplete leaves the scene only while it is
        /// true, and opening the panel resets it to false.
        /// </summary>
        bool m_LeaveGameOnSaveDone;
        bool m_LeavesToMainMenu;
        bool m_ForceStayingAtScene;
        /// <summary>
        /// Makes a second OnSaveAndLeave call while a save coroutine is running end immediately.
        /// </summary>
        bool m_SavingInProgress;

        Action m_OnCancel;
        Action m_OnSave;
        Action m_OnDoNotSave;

        public CGUIPanelSaveConfirmation() {            
        }

        /// <summary>
        /// Subscribes on open and unsubscribes on close.
        /// </summary>
        protected override void OnOpenOrClose(bool open) {
            base.OnOpenOrClose(open);
            if (open) {
                m_LeaveGameOnSaveDone = false;
                LocalCallbacks.OnSaveStart += HandleSaveStart;
                LocalCallbacks.OnSaveComplete += HandleSaveComplete;
            } else {
                LocalCallbacks.OnSaveStart -= HandleSaveStart;
                LocalCallbacks.OnSaveComplete -= HandleSaveComplete;
            }
        }

        public void Init(Action onCancel, Action onSave, Action onDoNotSave, bool forceStayingAtScene)
        {
            m_OnCancel = onCancel;
            m_OnSave = onSave;
            m_OnDoNotSave = onDoNotSave;
            m_ForceStayingAtScene = forceStayingAtScene;
            // The callback overload always sets leaving to the main menu, whenever it leaves the
            // scene at all.
            m_LeavesToMainMenu = true;
        }

        public void Init(bool leavesToMainMenu = false) {
            m_LeavesToMainMenu = leavesToMainMenu;
            m_ForceStayingAtScene = false;
            ClearCallbacks();
        }

        public void OnSaveAndLeave()
        {
            g.PanelManager.StartCoroutine(OnSaveAndLeaveCoro());
        }

        public IEnumerator OnSaveAndLeaveCoro()
        {
            if (m_SavingInProgress) {
                yield break;
            }
            m_SavingInProgress = true;
            g.YCanvasGUI.ToggleSavingText(true);

            // Outside the editor, a scenario whose guid is the empty world base counts as the
            // Turtle Builder; its save coroutine is awaited, while the GameSaver path is called
            // and the coroutine moves on without waiting for it.
            bool turtleBuilder = !ylands.g.IsGameEditorMode && ylands.g.GameState.Scenario.Guid == ScenarioSettings.EmptyWorldBaseGuid;
            if (turtleBuilder) {
                yield return g.PanelManager.StartCoroutine(CGameModeManager.Instance.EditMode.ManualSave());
            }
            else {
                CSingleton<GameSaver>.Instance.Save(true, SaveGameCause.Manual, true);
            }

            CSingleton<CChat>.Instance.Disabled = true;
            // From here on, a later save-complete event also calls LeaveScene through
            // HandleSaveComplete.
            m_LeaveGameOnSaveDone = true;
            if (!m_ForceStayingAtScene) {
                CSingleton<YGUIEditor>.Instance.ToggleGUI(false);
                g.YCanvasGUI.SetVisibility(YGUICanvas.EHUDState.NothingVisible);
            } else {
                g.PanelManager.GoBackInPanelSuccession();
            }

            if (m_OnSave != null)
            {
                m_OnSave();
                ClearCallbacks();
            }

            if (!m_ForceStayingAtScene) {
                LeaveScene();
            }
            m_SavingInProgress = false;
        }

        void ClearCallbacks()
        {
            m_OnCancel = null;
            m_OnSave = null;
            m_OnDoNotSave = null;
        }

        public void OnJustLeave()
        {
            if (m_OnDoNotSave != null)
            {
                m_OnDoNotSave();
                ClearCallbacks();
            }

            // When staying in the scene is forced, the panel just closes; otherwise chat and the
            // editor GUI are switched off and the saving text hidden before leaving.
            if (m_ForceStayingAtScene) {
                g.PanelManager.GoBackInPanelSuccession();
            } else {
                CSingleton<CChat>.Instance.Disabled = true;
                CSingleton<YGUIEditor>.Instance.ToggleGUI(false);
                g.YCanvasGUI.ToggleSavingText(false);
                LeaveScene();
            }
        }

        /// <summary>
        /// Reached from the coroutine, from OnJustLeave and from HandleSaveComplete; each call
        /// steps back in the panel succession, and unless staying is forced it fades the screen and
        /// starts an exit.
        /// </summary>
        private void LeaveScene() {
            g.PanelManager.GoBackInPanelSuccession();
            if (!m_ForceStayingAtScene) {
                g.YCanvasGUI.FadeScreenActive = true;

                if (m_LeavesToMainMenu) {
                    CScene.Instance.ExitToMainMenu();
                } else {
                    CScene.Instance.ExitAsync(false, false);
                }
            }
        }

        public void OnCancel()
        {
            if (m_OnCancel != null)
            {
                m_OnCancel();
                ClearCallbacks();
            }

            g.PanelManager.GoBackInPanelSuccession();
        }

        void HandleSaveStart(SaveGameCause cause) { }

        void HandleSaveComplete(SaveGameCause cause) {
            if (m_LeaveGameOnSaveDone)
            {
                LeaveScene();
            }
        }

        #region InputSink implementation

        bool InputSink.HasCursor
        {
            get { return true; }
        }

        public bool ProcessInput(FrameInput input) { return false; }

        public void OnFocusChange(InputSinkFocusChange change) {}

        #endregion
    }
}
