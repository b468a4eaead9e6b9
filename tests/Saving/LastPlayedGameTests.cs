/*
 * Registers a scenario save under a new guid, records it as the last edited scenario, and expects
 * the last-played lookup to return that same save object.
 */
using System;
using ylands;
using ylands.persistence;
using Xunit;

public class LastPlayedGameTests
{
    [Fact]
    public void LastEditedScenarioIsFoundAgainAmongTheSaves()
    {
        // A fresh guid, so no save left by another test can match.
        var guid = Guid.NewGuid();
        var scenario = new ScenarioSaveData();
        scenario.SerializeScenarioSettings(new ScenarioSettings { Guid = guid, Name = "Reef" });
        YSaveManager.Instance.RegisterNewScenarioData(scenario);

        // What the edit mode records on leaving, the main menu's resume reads back.
        CvarLastPlayedGame.Set(ylands.RecentPlayType.EditScenario, guid);
        var last = YSaveManager.Instance.GetLastPlayedGameData();

        Assert.Equal(ylands.RecentPlayType.EditScenario, last.Type);
        Assert.Same(scenario, last.Data);
    }
}
