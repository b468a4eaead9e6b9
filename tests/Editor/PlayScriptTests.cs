/*
 * Drives a scenario's time triggers through the play-mode simulation step. The test builds
 * edit-time logic objects, turns them into play data and starts the play scripts through
 * reflection. It then advances the engine clock with YTime.Update and calls Simulate between
 * checks. The clock, game state and game mode are globals shared with the other tests of the
 * Engine collection, so the test saves them first and restores them in finally.
 */
using System.Reflection;
using ylands;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class PlayScriptTests
{
    // In play, the game mode's step of the world simulation runs the scenario's scripts: a time trigger fires its
    // actions once its real seconds have passed (here it disables a second trigger), once only when it repeats none.
    [Fact]
    public void TimeTriggerFiresItsActionsWhenItsTimeHasPassed()
    {
        // Saved so the finally block can put back the global clock that the Update calls below
        // overwrite.
        float unpausedReal = YTime.UnpausedReal, real = YTime.Real, realDt = YTime.RealDt, gameDt = YTime.GameDt;
        try
        {
            ConsoleCommandTests.WithShippedDefinitions(() =>
            {
                var scripts = new EditScenarioScripts();
                // The 100-second delay is far beyond the three seconds simulated, so this trigger
                // never fires; it only serves as the target of the disable action.
                var other = new EditTimeTrigger { Prototype = g.DB.GetGameLogic(new AssetID(4)), Time = new EditTime { duration = 100 } };
                var disable = new EditEnableGameLogicAction { GameLogic = other, Enable = false };
                var trigger = new EditTimeTrigger { Prototype = other.Prototype, Time = new EditTime { duration = 2 }, Actions = new EditScriptAction[] { disable } };
                scripts.AddGameLogicObjectToWorld(other);
                scripts.AddGameLogicObjectToWorld(trigger);
                var world = new WorldData(new YlandSettings());
                // As a new game's start makes its play data (CStarterScene).
                world._scenarioData = (PlayScenarioScripts)typeof(EditScenarioScripts).GetMethod("GetInitialScenarioPlayData",
                    BindingFlags.Instance | BindingFlags.NonPublic).Invoke(scripts, new object[] { world });
                g.GameState = new GameState(new ScenarioSettings(), scripts, world);
                CGameModeManager.SetMode(new HostGamePlayMode(null, null));
                // Starts the play scripts by invoking the non-public Start through reflection,
                // before any simulation step.
                typeof(CommonScenarioScripts).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(g.PlayScripts, null);
                // Looks up the play-side object by the edit object's Uid, so each check sees the
                // state left by the latest Simulate.
                System.Func<bool> enabled = () => g.PlayScripts.GetEditGameLogicObject(other.Uid).enabled;

                // Real time is 1 s, below the trigger's 2 s delay, so the other trigger stays
                // enabled.
                YTime.Update(1f, 0f, 1f, 1.5f, 0f, 0f);
                CGameModeManager.Instance.Simulate();
                Assert.True(enabled());

                // At 2 s the delay has passed, so the disable action runs.
                YTime.Update(2f, 0f, 2f, 1f, 0f, 0f);
                CGameModeManager.Instance.Simulate();
                Assert.False(enabled());

                // After the other trigger is re-enabled, a step to 3 s with a 5 s delta leaves it
                // enabled, which shows the trigger did not fire a second time.
                g.PlayScripts.SetEnableGameLogic(other.Uid, true, false);
                YTime.Update(3f, 0f, 3f, 5f, 0f, 0f);
                CGameModeManager.Instance.Simulate();
                Assert.True(enabled());
            });
        }
        finally
        {
            CGameModeManager.SetMode(null);
            g.GameState = null;
            YTime.Update(unpausedReal, 0f, real, realDt, 0f, gameDt);
        }
    }
}
