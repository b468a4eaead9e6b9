using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class AIDirectorTests
{
    [Fact]
    public void TheHostedWorldsAnimalManagerRaisesTheNextNightsAttackChanceWhenItsHuntingHourPassesWithoutAnAttack()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            // One real second is one game hour; the clock stands at half past one on the second day, so the last attack (none)
            // lies over 20 hours back. The shipped global AI definition: no attack on the first night, a minimum chance of 50.
            g.World.GameTimeScale = 3600f;
            g.World.GameTimeSeconds = 25.5f * 3600f;
            EngineLoop.Step(0f);
            Assert.Equal(0f, g.World._aiDirectorData.CurrentChanceOfAnimalAttack);

            EngineLoop.Step(0.5f);
            EngineLoop.Step(0.5f);

            Assert.Equal(50f, g.World._aiDirectorData.CurrentChanceOfAnimalAttack);
        }
        finally
        {
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
