using Game.Tests.Starts;
using UnityEngine;
using Xunit;
using ylands;
using ylands.gui;

[Collection("Engine")]
public class QuittingTests
{
    // The main menu's exit button quits the game (Quitter.Quit): once the trial time log is done the quit is let through,
    // the engine's loop ends and its objects go, each disabled with the others still there (the loading overlay's stops its
    // fade on the ApplicationQuit object that runs it).
    [Fact]
    public void ExitButtonOfTheMainMenuEndsTheEngineLoop()
    {
        PlaySceneTests.InMainMenu(new string[0], () =>
        {
            CStarterScene.Instance.StartMenuPanel.OnExitPressed();
            for (int frame = 0; frame < 300 && !ApplicationQuit.Instance.PermitQuit; frame++)
                EngineLoop.Step(0.1f);

            Assert.True(ApplicationQuit.Instance.PermitQuit);
            var error = System.Console.Error;
            var log = new System.IO.StringWriter();
            System.Console.SetError(log);
            try { EngineLoop.Run(); } // returns once the engine has quit
            finally { System.Console.SetError(error); error.Write(log); }
            Assert.Null(ApplicationQuit.Instance);
            Assert.DoesNotContain("Exception", log.ToString());
        });
    }
}
