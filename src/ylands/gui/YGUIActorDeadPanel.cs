/*
 * Shows the death screen with the cause of death, and offers respawn, a new character or a return
 * to the main menu. Opening the panel sets which buttons show and can be pressed, then fills in
 * the cause text. Respawn and character change send a death-reaction command, close the panel and
 * subscribe to the response. A role-unavailable response shows a warning and reopens this panel.
 * The main-menu path requests a save, exits the scene and sends the exit command.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui {
    public class YGUIActorDeadPanel : CGUIPanel {

        public Text m_Text;
        public Text m_DeadCauseText;

        public Button m_ButtonBackToMainMenu;
        public Button m_ButtonNewCharacter;
        public Button m_ButtonRespawn;

        private CanvasGroup m_CanvasGroup;

        protected override void OnOpenOrClose(bool open) {
            base.OnOpenOrClose(open);
            if (open) {
                // With the PaxE17Promo flag set, the new-character and main-menu buttons are
                // hidden, and respawn is left in whatever state it already had.
                if (GameConfig.GetBool("PaxE17Promo", false)) {
                    m_ButtonNewCharacter.gameObject.SetActive(false);
                    m_ButtonBackToMainMenu.gameObject.SetActive(false);
                } else {
                    m_ButtonNewCharacter.gameObject.SetActive(true);
                    m_ButtonBackToMainMenu.gameObject.SetActive(true);

                    // A new character is blocked in debug sessions, and respawn can be pressed
                    // only while the player awaits respawn.
                    m_ButtonNewCharacter.interactable = !g.GameState.Settings.mDebugSession;
                    m_ButtonRespawn.interactable = g.Player.AwaitingRespawn();
                }
                RefreshTexts();
            }
        }

        private void RefreshTexts() {
            Player.DieCause cause = g.Player.LastDieCause;
            m_DeadCauseText.text = CTools.GetDeathTextForCause(cause, g.World);
        }

        public void OnChangeCharPressed() {
            g.YCanvasGUI.RoleSelectionWizard(CmdDeathReaction.GetAvailableRoles(g.GameState, g.Player.ScenarioRoleID),
                new ScenarioAvatarDescriptor {
                    RoleId = g.Player.ScenarioRoleID,
                    Character = g.Player.BodyDescriptor,
                    Name = g.Player.Name
                },
                body => {
                    CmdDeathReaction.Fire_ChangeCharacter(body);
                    // The subscription is made after the command is fired; the handler removes
                    // itself on its first call, so each press is matched with one handled
                    // response.
                    WorldUpdateSubscription.Subscribe<CmdDeathReaction.Response>(OnDeatchReactionResponse);
                    g.PanelManager.GoBackInPanelSuccession();
                }, () => { });
        }

        public override void ProcessEvents() {
            base.ProcessEvents();
            // Runs each time events are processed, so the screenshot key still opens the top
            // in-game menu with a stored screenshot while this panel is up.
            if (Keybindings.CurrentBindings[(int)ActionTrigger.TAKE_SCREENSHOT].UiGetKeyDown())
            {
                CSingleton<YGUIIngameMenu>.Instance.StoreScreenshotAndOpenTopIngameMenu();
            }
        }

        private void OnDeatchReactionResponse(CmdDeathReaction.Response r) {
            WorldUpdateSubscription.Unsubscribe<CmdDeathReaction.Response>(OnDeatchReactionResponse);
            // Only a role-unavailable result needs handling here; other results leave the panel
            // closed.
            if (r.Result == CmdDeathReaction.RC.ROLE_UNAVAILABLE) {
                g.ShowWarning("gui.scenarioRoleUnavailable".LocalizeBase(false));
                g.PanelManager.ShowPanel(this);
            }
        }

        public void OnMainMenuPressed() {
            g.PanelManager.GoBackInPanelSuccession();
            // The death-time save is requested asynchronously, before the scene exit starts and
            // before the exit command is sent.
            CSingleton<GameSaver>.Instance.SaveAgainAsapAsync(SaveGameCause.AutoOnDeath);
            CScene.Instance.ExitToMainMenu();
            CmdDeathReaction.Fire_Exit();
        }

        public void OnRespawnPressed() {
            g.PanelManager.GoBackInPanelSuccession();
            WorldUpdateSubscription.Subscribe<CmdDeathReaction.Response>(OnDeatchReactionResponse);
            CmdDeathReaction.Fire_Respawn();
        }
    }
}
