using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;

public class SavingTests
{
    [Fact]
    public void SaveIsRefusedOnClientsInDebugSessionsForTheEmptyBaseWorldAndWithNoSaving()
    {
        // GameSaver is internal to the game: it is reached as the quicksave key reaches it, as a component.
        var host = new GameObject("Systems");
        var saver = host.AddComponent(typeof(g).Assembly.GetType("ylands.GameSaver"));
        MethodInfo save = saver.GetType().GetMethod("Save");
        object Save() => save.Invoke(saver, new object[] { true, SaveGameCause.Manual, false });
        if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
            typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var noSaving = GameConfig.FindOrCreateVariable("NoSaving", false, ConfigVariableFlags.ConsoleEditable);
        try
        {
            g.GameState = new GameState();
            CGameModeManager.SetMode(new ClientGamePlayMode());
            Assert.Null(Save());
            CGameModeManager.SetMode(null);

            g.GameState.Settings.mDebugSession = true;
            Assert.Null(Save());
            g.GameState.Settings.mDebugSession = false;

            g.GameState.Scenario.Guid = ScenarioSettings.EmptyWorldBaseGuid;
            CGameModeManager.SetMode(new GameEditGameMode(null));
            Assert.Null(Save());
            CGameModeManager.SetMode(null);

            noSaving.Value = true;
            Assert.Null(Save());
        }
        finally
        {
            noSaving.Value = false;
            CGameModeManager.SetMode(null);
            g.GameState = null;
            Object.DestroyImmediate(host);
        }
    }
}
