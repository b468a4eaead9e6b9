/*
 * Checks how YUnitStateDefinitions.GetResultStateStage maps a unit state's index and the share of
 * it left, from 0 to 1, to a named stage, for health and for hunger.
 */
using ylands;
using Xunit;

public class PlayerStatesTests
{
    [Fact]
    public void BodyHealthStageFollowsTheShareOfHealthLeft()
    {
        int hp = (int)UnitState.HP;
        Assert.Equal("HEALTHY", YUnitStateDefinitions.GetResultStateStage(hp, 1f).Name);
        Assert.Equal("HEALTHY", YUnitStateDefinitions.GetResultStateStage(hp, 0.8f).Name);
        // 0.8 still counts as healthy but 0.6 does not, so the boundary between these two stages
        // lies between those shares.
        Assert.Equal("INJURED", YUnitStateDefinitions.GetResultStateStage(hp, 0.6f).Name);
        Assert.Equal("SERIOUSLY INJURED", YUnitStateDefinitions.GetResultStateStage(hp, 0.1f).Name);
    }

    [Fact]
    public void HungerStagesRunFromSatedToStarving()
    {
        int hunger = (int)UnitState.HUNGER;
        var sated = YUnitStateDefinitions.GetResultStateStage(hunger, 0.9f);
        var starving = YUnitStateDefinitions.GetResultStateStage(hunger, 0f);
        Assert.Equal("SATED", sated.Name);
        Assert.Equal("STARVING", starving.Name);
        // The starving stage's StateValueImpact must be lower than the sated stage's.
        Assert.True(starving.StateValueImpact < sated.StateValueImpact);
    }
}
