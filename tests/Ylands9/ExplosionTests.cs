using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class ExplosionTests
{
    [Fact]
    public void AMineKilledByDamageBlowsUpHurtsWhatIsNearAndSetsOffTheMineBesideIt()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        DefinitionsTests.AddEntity(definitions, 210, "MINE",
            "<entry><object type=\"ylands.LandMineFacet\"><Radius>4</Radius><Damage>100</Damage></object></entry>");
        DefinitionsTests.AddEntity(definitions, 211, "BARREL");
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            var first = EntityDamageTests.Place(210, new Vector3(0, 1, 0));
            var second = EntityDamageTests.Place(210, new Vector3(2, 1, 0));
            var barrel = EntityDamageTests.Place(211, new Vector3(0, 1, 2));
            var far = EntityDamageTests.Place(211, new Vector3(20, 1, 0));
            barrel.MaxHP = barrel.HP = far.MaxHP = far.HP = 1000;

            first.UReceiveDamage(1f, null, DamageCause.HIT_BY_PROJECTILE, DamageType.Explosive);
            Assert.True(first.IsDead);
            Assert.NotNull(first.World);
            for (int i = 0; i < 10; i++)
                EngineLoop.Step(0.1f);

            Assert.Null(first.World);
            Assert.Null(second.World);
            // Hit by both blasts: about 62 from the first (1.5 away), 47 from the second (2.1 away), radius 4 +-10 %.
            Assert.InRange(barrel.HP, 870, 910);
            Assert.Equal(1000, far.HP);
        }
        finally
        {
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
