/*
 * Runs a console session over the shipped definitions while world updates go to an empty
 * dispatcher, and reads the player's walking speed and effect list after each typed command.
 */
using ylands;
using Xunit;

[Collection("Engine")]
public class StatusEffectTests
{
    // The shipped effect typed with /asf raises the character's walking speed; applied again it replaces the
    // running one instead of adding up.
    [Fact]
    public void AppliedEffectModsAttributeAndReplacesTheRunningOne()
    {
        var dispatcher = WorldUpdateDispatcher.CurrentDispatcher;
        // The previous dispatcher is restored in the finally block, even when an assert fails.
        WorldUpdateDispatcher.CurrentDispatcher = EmptyWorldUpdateDispatcher.Instance;
        try
        {
            ConsoleCommandTests.WithShippedDefinitions(() =>
            {
                using (var session = new ConsoleCommandTests.Session())
                {
                    Player ann = session.Ann;
                    float walking = ann.GetAttributeValue(PlayerAttribute.SPEED_FACTOR_WALKING);

                    session.Type("/asf speed");
                    Assert.Equal(walking + 20f, ann.GetAttributeValue(PlayerAttribute.SPEED_FACTOR_WALKING));
                    Assert.Single(ann.StatusEffects);

                    session.Type("/asf speed");
                    // This is the same value as after the first command; two stacked copies would
                    // give walking + 40.
                    Assert.Equal(walking + 20f, ann.GetAttributeValue(PlayerAttribute.SPEED_FACTOR_WALKING));
                    Assert.Single(ann.StatusEffects);
                }
            });
        }
        finally
        {
            WorldUpdateDispatcher.CurrentDispatcher = dispatcher;
        }
    }
}
