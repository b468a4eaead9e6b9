using System.Linq;
using ylands;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class ScenarioScriptTests
{
    // A time trigger that sends an event to an entity: validated (its entity is not chosen yet) and saved with
    // the scenario, it loads back with its delay and its action.
    [Fact]
    public void TimeTriggerIsValidatedAndSavedWithTheScenario()
    {
        g.GameState = new GameState();
        try
        {
            ConsoleCommandTests.WithShippedDefinitions(() =>
            {
                var scripts = new EditScenarioScripts();
                var trigger = new EditTimeTrigger { Prototype = g.DB.GetGameLogic(new AssetID(4)), Time = new EditTime { duration = 7 } };
                trigger.Actions = new EditScriptAction[] { new EditSendEntityEventAction() };
                scripts.AddGameLogicObjectToWorld(trigger);

                Assert.Single(scripts.GetGameLogicErrors());
                Assert.True(scripts.HasErrors());

                var scenario = new ScenarioSaveData();
                scenario.SerializeScenarioSettings(new ScenarioSettings { Name = "Bay" });
                scenario.SerializeScenarioScripts(scripts);
                var loaded = new ScenarioSaveData();
                loaded.FromBytes(scenario.ToBytes());

                var loadedTrigger = (EditTimeTrigger)loaded.LoadScenarioScripts().GetEditGameLogicObjects(typeof(EditTimeTrigger)).Single();
                Assert.Equal(7f, loadedTrigger.Time.duration);
                Assert.IsType<EditSendEntityEventAction>(loadedTrigger.Actions.Single());
                Assert.Equal(trigger.Uid, loadedTrigger.Uid);
            });
        }
        finally
        {
            g.GameState = null;
        }
    }
}
