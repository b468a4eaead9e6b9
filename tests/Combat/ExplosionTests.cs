/*
 * Two blast tests, each in a freshly started world that is stopped in finally. In the first, a
 * mine (2810) killed by explosive damage goes off during the steps that follow and sets off the
 * mine 2 m away. Both blasts hurt a barrel near them, but not a barrel 20 m off. In the second, a
 * grenade thrown along a ray flies its arc and goes off beside a crate once its fuse ends.
 */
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
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            var first = EntityDamageTests.Place(2810, new Vector3(0, 1, 0));
            var second = EntityDamageTests.Place(2810, new Vector3(2, 1, 0));
            var barrel = EntityDamageTests.Place(2809, new Vector3(0, 1, 2));
            var far = EntityDamageTests.Place(2809, new Vector3(20, 1, 0));
            // At 1000 HP neither barrel can die, so what the blasts take off can be read from the
            // HP that is left.
            barrel.MaxHP = barrel.HP = far.MaxHP = far.HP = 1000;
            // The barrel's model gets a second collider, a lid: each blast hurts the entity once.
            var lid = barrel.GO.AddComponent<BoxCollider>();
            lid.size = new Vector3(0.8f, 0.1f, 0.8f);
            lid.center = new Vector3(0, 1.05f, 0);

            first.UReceiveDamage(1f, null, DamageCause.HIT_BY_PROJECTILE, DamageType.Explosive);
            Assert.True(first.IsDead);
            // The killed mine is dead but still in the world; it only blows up and leaves during
            // the steps below.
            Assert.NotNull(first.World);
            for (int i = 0; i < 10; i++)
                EngineLoop.Step(0.1f);

            Assert.Null(first.World);
            // The second mine is gone as well, set off by the first one's blast.
            Assert.Null(second.World);
            // Hit by both blasts: about 62 from the first (1.5 away), 47 from the second (2.1 away), radius 4 +-10 %.
            Assert.InRange(barrel.HP, 870, 910);
            // At 20 m the far barrel is outside the blast radius and stays whole.
            Assert.Equal(1000, far.HP);
        }
        finally
        {
            HeatTests.StopWorld(loop, definitions);
        }
    }

    [Fact]
    public void AThrownGrenadeFliesItsArcAndGoesOffWhenItsFuseEnds()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            var thrower = Player.Create(Vector3.zero, Quaternion.identity, new CharacterBodyDescriptor(), "Thrower", default(Suid));
            thrower.AddToWorld(g.World, null);
            var grenade = EntityDamageTests.Place(1508, new Vector3(0, 2, 0));
            var crate = EntityDamageTests.Place(2809, new Vector3(2.6f, 1, 0));
            crate.MaxHP = crate.HP = 1000;

            // Thrown up and forward at 5 m/s; the fuse ends about 2.5 m further, beside the crate.
            WuThrowGrenade.Fire(grenade, thrower, new Ray(new Vector3(0, 2, 0), new Vector3(1, 1, 0)), 5f);
            for (int i = 0; i < 3; i++)
                EngineLoop.Step(0.1f);
            // After three 0.1 s steps the grenade should be roughly 1 m out and up from where it
            // started, still in flight.
            Assert.InRange(grenade.GO.transform.position.x, 0.5f, 1.5f);
            Assert.InRange(grenade.GO.transform.position.y, 2.5f, 3.5f);
            // The fuse has not ended yet, so the crate is still whole.
            Assert.Equal(1000, crate.HP);

            for (int i = 0; i < 10; i++)
                EngineLoop.Step(0.1f);
            // After ten more steps the fuse has ended: the grenade has left the world and its
            // blast has hurt the crate.
            Assert.Null(grenade.World);
            Assert.True(crate.HP < 1000);
        }
        finally
        {
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
