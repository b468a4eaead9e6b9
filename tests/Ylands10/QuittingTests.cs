using Game.Tests.Starts;
using UnityEngine;
using Xunit;
using ylands;
using ylands.gui;

[Collection("Engine")]
public class QuittingTests
{
    // The main menu's exit button quits the game (Quitter.Quit): once the trial time log is done the quit is let through,
    // the engine's loop ends and its objects go.
    [Fact]
    public void ExitButtonOfTheMainMenuEndsTheEngineLoop()
    {
        PlaySceneTests.InMainMenu(new string[0], () =>
        {
            CStarterScene.Instance.StartMenuPanel.OnExitPressed();
            for (int frame = 0; frame < 300 && !ApplicationQuit.Instance.PermitQuit; frame++)
                EngineLoop.Step(0.1f);

            Assert.True(ApplicationQuit.Instance.PermitQuit);
            EngineLoop.Run(); // returns once the engine has quit
            Assert.Null(ApplicationQuit.Instance);
        });
    }
}
