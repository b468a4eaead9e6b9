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
        DefinitionsTests.AddEntity(definitions, 240, "GATE",
            "<entry><object type=\"ylands.DoorFacet\"></object></entry><entry><object type=\"ylands.LockFacet\"></object></entry>");
        Resources.RegisterPrefab("Ylands9/GATE", () =>
        {
            var go = new GameObject("GATE");
            go.AddComponent<OpenCloseDoorAspect>();
            new GameObject("Inside").transform.SetParent(go.transform, false);
            return go;
        });
        DefinitionsTests.AddEntity(definitions, 241, "GATEKEY",
            "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>1</MaxStackCount></object></entry><entry><object type=\"ylands.KeyFacet\"></object></entry>");
        DefinitionsTests.AddEntity(definitions, 242, "LEVER",
            "<entry><object type=\"ylands.LeverSwitchFacet\"><ActivateSwitchAnimatorKey>on</ActivateSwitchAnimatorKey></object></entry>");
        Resources.RegisterPrefab("Ylands9/LEVER", () =>
        {
            var go = new GameObject("LEVER");
            go.AddComponent<CLeverSwitchAspect>();
            go.AddComponent<Animator>();
            return go;
        });
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            var gate = EntityDamageTests.Place(240, new Vector3(1, 1, 1));
            var key = EntityDamageTests.Place(241, new Vector3(3, 1, 1)).GetModule<KeyModule>();
            var door = gate.GetModule<DoorModule>();

            gate.HandleEvent("lock", key);
            Assert.True(door.IsLocked);
            Assert.NotEqual(0u, key.Lock);
            Assert.Equal(key.Lock, gate.GetModule<LockModule>().Key);
            gate.HandleEvent("open", null);
            Assert.False(door.IsOpen);

            gate.HandleEvent("unlock", null);
            gate.HandleEvent("open", null);
            for (int i = 0; i < 10; i++)
                EngineLoop.Step(0.1f);
            Assert.True(door.IsOpen);
            Assert.Equal(Quaternion.Euler(0, 90, 0), door.TurnableDoor.localRotation);

            var lever = EntityDamageTests.Place(242, new Vector3(5, 1, 1));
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
        DefinitionsTests.AddEntity(definitions, 243, "SNARE",
            "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>1</MaxStackCount></object></entry>" +
            "<entry><object type=\"ylands.LegHoldTrapFacet\"><Damage>30</Damage><ActivateTrapAnimatorKey>armed</ActivateTrapAnimatorKey></object></entry>", "<MaxHP>50</MaxHP>");
        Resources.RegisterPrefab("Ylands9/SNARE", () =>
        {
            var go = new GameObject("SNARE");
            go.AddComponent<BoxCollider>();
            go.AddComponent<Animator>();
            go.AddComponent<CLegHoldTrapAspect>();
            return go;
        });
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            var snare = EntityDamageTests.Place(243, new Vector3(1, 1, 1));
            var trap = snare.GetModule<LegHoldTrapModule>();
            var item = snare.GetModule<Item>();

            snare.HandleEvent("activate_trap", null);
            Assert.True(trap.IsActive);
            Assert.True(snare.GO.GetComponent<Animator>().GetBool("armed"));
            Assert.Equal((ItemFlags)0, item.Flags & ItemFlags.CanPickup);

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
