using System;
using UnityEngine;
using ylands.mp;

namespace ylands.gui
{
    /// <summary>
    /// Joining a session from the main menu: shows the attempt on the loading overlay and, when
    /// the join fails, tells why and turns the camera back down to the menu.
    /// </summary>
    public class ClientConnectionProgress : MonoBehaviour
    {
        public void BeginAttempt()
        {
            CSingleton<UiLoadingOverlay>.Instance.IsLoadingSignEnabled = true;
            CSingleton<UiLoadingOverlay>.Instance.SetBottomProgressText(
                "progress.connectingToSession".LocalizeBase());
        }

        /// <summary>
        /// Called by the client with the result of the join. On success the client goes on to
        /// load the game; on an error the player is shown the reason and brought back to the menu
        /// once the message is confirmed.
        /// </summary>
        public void OnConnectAttemptDone(ConnectionError error)
        {
            if (error == ConnectionError.Ok)
            {
                return;
            }

            Debug.LogWarningFormat("joining the session failed: {0}", error);

            var msgBoxConfirmed = new Box<bool>(false);
            ShowMessageBox(
                "error.connectionFailed".LocalizeBase(),
                ("connectionError." + error).LocalizeBase(),
                "gui.msgBox.ok".LocalizeBase(),
                () => { msgBoxConfirmed.value = true; });

            CStarterScene scene = GetComponent<CStarterScene>();
            scene.StartCoroutine(scene.StartTurnCamDownFromSkyCoro(() => { return msgBoxConfirmed.value; }));
        }

        public void ShowMessageBox(string header, string message, string button, Action onConfirm)
        {
            CSingleton<UiLoadingOverlay>.Instance.IsLoadingSignEnabled = false;
            CSingleton<UiLoadingOverlay>.Instance.SetBottomProgressText(string.Empty);
            GetComponent<CStarterScene>()._genericMessageBox.Show(header, message, button, onConfirm);
        }
    }
}
