using UnityEngine;
using Xunit;
using ylands;

namespace Game.Tests.Gui
{
    [Collection("Engine")]
    public class HudTests
    {
        // In a hosted game the game's canvas is up with the third-person camera active and its reticle shown; the pause key
        // opens the pause menu on the panel stack, which hides the reticle.
        [Fact]
        public void PauseKeyOpensPauseMenuOverTheHud() { HostedGameTests.Check("pause"); }

        // (in the hosted game that HostedGameTests shares; its Resume closes the menu after)
        internal static void PauseKeyOpensPauseMenu()
        {
            Assert.Equal(CCameraManager.ECameraType.Zelda, g.CameraMgr.activeCameraType);
            EngineLoop.Step(0.1f);
            Assert.True(ylands.gui.g.YCanvasGUI.m_TargetReticle.activeSelf);

            Input.SetKey(KeyCode.Escape, true);
            EngineLoop.Step(0.02f);
            Input.SetKey(KeyCode.Escape, false);
            EngineLoop.Step(0.02f);
            EngineLoop.Step(0.02f);
            Assert.Same(ylands.gui.g.Menu.m_PanelMenuTop, ylands.gui.g.PanelManager.Current);
            Assert.False(ylands.gui.g.YCanvasGUI.m_TargetReticle.activeSelf);
            ylands.gui.g.Menu.m_PanelMenuTop.m_ResumeButton.OnSubmit(null);
            EngineLoop.Step(0.02f);
        }
    }
}
