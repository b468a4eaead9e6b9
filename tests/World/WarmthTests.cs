using UnityEngine;
using ylands;
using Xunit;

[Collection("Engine")]
public class WarmthTests
{
    // A player standing by the shipped campfire warms past the body's comfort: over the world's seconds its body temperature
    // rises above the ideal and it starts to overheat.
    [Fact]
    public void PlayerByTheCampfireOverheats()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        var loop = HeatTests.StartWorld(definitions);
        Player player = null;
        try
        {
            EntityDamageTests.Place(2711, new Vector3(3, 1, 2));
            player = Player.Create(new Vector3(2, 1, 2), Quaternion.identity, new CharacterBodyDescriptor(), "Tester", default(Suid));
            player.AddToWorld(g.World, null);
            player.UAssignGO();
            Assert.Equal(37f, player.GetBodyTemperature());

            for (int i = 0; i < 100; i++)
                EngineLoop.Step(0.1f);

            Assert.True(player.GetBodyTemperature() > 37f, "body at " + player.GetBodyTemperature());
        }
        finally
        {
            if (player?.GO != null)
                Object.DestroyImmediate(player.GO);
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
