/*
 * Place builds an entity from the prototype with the given id, using that prototype's first world
 * prefab, at the position with no rotation, spawns it as a static entity and gives it its game
 * object; the other combat tests set up their targets through it. The test starts a fresh world,
 * wears a cask (2809) down with crushing hits and checks that its death takes it out of the world
 * and leaves its loot behind.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class EntityDamageTests
{
    internal static Entity Place(int id, Vector3 position)
    {
        var prototype = g.DB.GetEntity(new AssetID(id));
        var entity = Entity.Create(prototype, position, Quaternion.identity, prototype.WorldPrefabs[0]);
        g.SpawnStaticEntity(new SpawnJob(entity), true);
        entity.UAssignGO();
        return entity;
    }

    [Fact]
    public void HitsWearAnEntityDownPastItsResistanceAndItsDeathDropsItsLoot()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            var cask = Place(2809, new Vector3(4, 1, 4));
            DamageInstance reported = null;
            // Keeps only the latest damage the world reports, so the check below sees the second
            // hit's cause.
            g.World.OnEntityDamaged += (entity, damage) => reported = damage;

            cask.UReceiveDamage(6f, null, DamageCause.HIT_BY_ACTOR, DamageType.Crushing);
            // The first hit of 6 leaves the cask at 6 HP, and the second hit of 1 leaves it at 5.
            Assert.Equal(6, cask.HP);
            cask.UReceiveDamage(1f, null, DamageCause.HIT_BY_ACTOR, DamageType.Crushing);
            Assert.Equal(5, cask.HP);
            Assert.Equal(DamageCause.HIT_BY_ACTOR, reported.Cause);

            // 20 is well past the 5 HP left, so the cask dies.
            cask.UReceiveDamage(20f, null, DamageCause.HIT_BY_ACTOR, DamageType.Crushing);
            Assert.True(cask.IsDead);
            Assert.Null(cask.World);
            // Single requires the loot to be the one entity left in the world: three fibres (2701)
            // lying within 1 of where the cask stood.
            var loot = g.World._entities.Values.Single().GetModule<Item>();
            Assert.Equal(2701, (int)loot.Prototype.ID);
            Assert.Equal(3, loot.Count);
            Assert.InRange(Vector3.Distance(loot.Object.Position, new Vector3(4, 1, 4)), 0f, 1f);
        }
        finally
        {
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
