/*
 * Restart prompt panel: OnResume returns to the previous panel, and OnRestart starts an
 * asynchronous restart of the current game through CCRestartCurrentGame.
 */
namespace ylands.gui {
    using UnityEngine;
    using UnityEngine.UI;
    using ylands;
    using ylands.cc;

    public class CGUIPanelIngMenuTopRestart : CGUIPanel {
        protected override void OnOpenOrClose(bool open) {
            base.OnOpenOrClose(open);
        }

        public void OnResume() {
            g.PanelManager.GoBackInPanelSuccession();
        }

        public void OnRestart() {
            CCRestartCurrentGame.RestartAsync();
        }
    }
}
