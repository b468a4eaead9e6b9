using UnityEngine;
using ylands;
using Xunit;

[Collection("Engine")]
public class WarmthTests
{
    // A player standing by a hot fire warms past the body's comfort: over the world's seconds its body temperature
    // rises above the ideal and it starts to overheat.
    [Fact]
    public void PlayerByAHotFireOverheats()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        DefinitionsTests.AddEntity(definitions, 9870, "BONFIRE",
            "<entry><object type=\"ylands.HeatSourceFacet\"><Temperature>400</Temperature><EffectRadius>4</EffectRadius></object></entry>");
        var loop = HeatTests.StartWorld(definitions);
        Player player = null;
        try
        {
            EntityDamageTests.Place(9870, new Vector3(3, 1, 2));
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
