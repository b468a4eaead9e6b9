/*
 * Two tests, each run in a world that HeatTests.StartWorld starts and the finally block stops. The
 * first locks a placed gate (2815) with a placed key (2816) and checks that the gate will not open
 * while locked. It then unlocks and opens the gate, steps until the door has turned, and switches
 * a lever (2817) whose animator is read. The second arms a leg-hold trap (803) and springs it with
 * a hit, checking its animator flag and whether it can be picked up.
 */
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class MechanismTests
{
    [Fact]
    public void AKeyLocksTheDoorItIsPairedWithAndTheLeverSwitchesItsAnimation()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            var gate = EntityDamageTests.Place(2815, new Vector3(1, 1, 1));
            var key = EntityDamageTests.Place(2816, new Vector3(3, 1, 1)).GetModule<KeyModule>();
            var door = gate.GetModule<DoorModule>();

            // The lock event pairs gate and key: the key's Lock becomes a nonzero id equal to the
            // gate's LockModule Key.
            gate.HandleEvent("lock", key);
            Assert.True(door.IsLocked);
            Assert.NotEqual(0u, key.Lock);
            Assert.Equal(key.Lock, gate.GetModule<LockModule>().Key);
            // While the gate is locked, the open event leaves the door shut.
            gate.HandleEvent("open", null);
            Assert.False(door.IsOpen);

            gate.HandleEvent("unlock", null);
            gate.HandleEvent("open", null);
            // Ten steps of 0.1 give the door a second to swing; its TurnableDoor then stands at 90
            // degrees about the y axis.
            for (int i = 0; i < 10; i++)
                EngineLoop.Step(0.1f);
            Assert.True(door.IsOpen);
            Assert.Equal(Quaternion.Euler(0, 90, 0), door.TurnableDoor.localRotation);

            var lever = EntityDamageTests.Place(2817, new Vector3(5, 1, 1));
            lever.HandleEvent("switch", null);
            Assert.True(lever.GetModule<LeverSwitchModule>().IsActive);
            Assert.True(lever.GO.GetComponent<Animator>().GetBool("on"));
        }
        finally
        {
            HeatTests.StopWorld(loop, definitions);
        }
    }

    [Fact]
    public void AnArmedLegHoldTrapCannotBePickedUpUntilAHitSpringsIt()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            var snare = EntityDamageTests.Place(803, new Vector3(1, 1, 1));
            var trap = snare.GetModule<LegHoldTrapModule>();
            var item = snare.GetModule<Item>();

            snare.HandleEvent("activate_trap", null);
            Assert.True(trap.IsActive);
            Assert.True(snare.GO.GetComponent<Animator>().GetBool("armed"));
            // Armed, the trap's item has the CanPickup bit cleared from its flags.
            Assert.Equal((ItemFlags)0, item.Flags & ItemFlags.CanPickup);

            // A 1-point projectile hit with no attacker springs the trap, which gives the
            // CanPickup bit back.
            snare.UReceiveDamage(1f, null, DamageCause.HIT_BY_PROJECTILE, DamageType.Piercing);
            Assert.False(trap.IsActive);
            Assert.False(snare.GO.GetComponent<Animator>().GetBool("armed"));
            Assert.Equal(ItemFlags.CanPickup, item.Flags & ItemFlags.CanPickup);
        }
        finally
        {
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
