using System;
using System.Collections.Generic;
using System.Linq;
using Game.Tests.Starts;
using UnityEngine;
using Xunit;
using ylands;

// The animals jobs checked in one hosted game of a newly generated yland (PlaySceneTests.PlayFromMainMenu): the first
// test that asks starts it and runs every job's check in it, each check on its own patch of ground apart from the
// others' and removing what it placed; each test then reports its own job's outcome.
[Collection("Engine")]
public class AnimalsTests
{
    static readonly Dictionary<string, Action> s_Jobs = new Dictionary<string, Action>
    {
        { "animals", AnimalsJob },
        { "occupancy", OccupancyJob },
        { "meshes", MeshesJob },
        { "beds", BedsJob },
        { "bedAfterDeath", BedAfterDeathJob },
        { "traps", TrapsJob },
    };
    static Dictionary<string, Exception> s_Outcomes;

    static void Run(string job)
    {
        if (s_Outcomes == null)
        {
            var outcomes = new Dictionary<string, Exception>();
            PlaySceneTests.PlayFromMainMenu(new string[0], PlaySceneTests.HostNewYland, () =>
            {
                foreach (var check in s_Jobs)
                {
                    try { check.Value(); outcomes[check.Key] = null; }
                    catch (Exception e) { outcomes[check.Key] = e; }
                }
            });
            s_Outcomes = outcomes;
        }
        Exception failure;
        Assert.True(s_Outcomes.TryGetValue(job, out failure), "the play scene did not get ready");
        if (failure != null)
            throw new Exception(job + " failed in the play scene", failure);
    }

    static void Steps(int count)
    {
        for (int i = 0; i < count; i++)
            EngineLoop.Step(0.1f);
    }

    // The point of the ground under x, z of the point, where the player aims to place something.
    static Vector3 Surface(Vector3 point)
    {
        RaycastHit hit;
        Assert.True(Physics.Raycast(point + Vector3.up * 50f, Vector3.down, out hit, 100f, g.Constant.LayerTerrainMask));
        return hit.point;
    }

    // An animal placed as the player places one (CmdPlaceAnimal, carried to the master).
    static Vector3 Grid(Vector3 point)
    {
        return new Vector3(Mathf.Round(point.x / 0.375f), Mathf.Round(point.y / 0.375f), Mathf.Round(point.z / 0.375f)) * 0.375f;
    }

    internal static Animal PlaceAnimal(int id, Vector3 position)
    {
        var before = g.World._animalSimulation._activeAnimals.ToList();
        CmdPlaceAnimal.Fire((AnimalPrototype)g.DB.GetEntity(new AssetID(id)), default(EntityVariantDescriptor), position, Quaternion.identity);
        for (int i = 0; i < 20 && g.World._animalSimulation._activeAnimals.Count == before.Count; i++)
            Steps(1);
        return g.World._animalSimulation._activeAnimals.Except(before).Single();
    }

    static void Remove(params Entity[] entities)
    {
        foreach (var entity in entities)
            if (entity.World != null)
                entity.Destroy();
        Steps(1);
    }

    // A deer placed beside the player flees from it; one grown hungry far from the player walks to food near it and
    // eats it at its eating clip's bite, and, fed, goes back to idling.
    static void AnimalsJob()
    {
        Vector3 player = g.Player.Position;
        var deer = PlaceAnimal(800, Surface(player + new Vector3(3, 0, 0)));
        try
        {
            Steps(10);
            Assert.Equal(YFSM.States.Flee, deer.AIState);
            Assert.True(Vector3.Distance(deer.Position, player) > 4f);
        }
        finally
        {
            Remove(deer);
        }

        Vector3 spot = Surface(player + new Vector3(0, 0, 25));
        var hungry = PlaceAnimal(800, spot);
        var berries = EntityDamageTests.Place(801, Surface(spot + new Vector3(1, 0, 0)));
        try
        {
            hungry.ModifyHunger(60);
            for (int i = 0; i < 100 && hungry.AIState != YFSM.States.Eating; i++)
                Steps(1);
            Assert.Equal(YFSM.States.Eating, hungry.AIState);
            for (int i = 0; i < 100 && berries.World != null; i++)
                Steps(1);
            Steps(10);
            Assert.Null(berries.World);
            Assert.True(hungry.Hunger < 50f);
            Assert.Equal(YFSM.States.Idle, hungry.AIState);
        }
        finally
        {
            Remove(hungry, berries);
        }
    }

    // The player places a leg-hold trap, arms it with a held use and steps back out of a deer's sight (12 m); bait laid
    // on the trap lures the deer, which eats it from its eating reach (1.3 times its chase stop distance, 1.95 m) as
    // its clip bites, springing the trap, which holds it.
    static void TrapsJob()
    {
        Entity trap = null, bait = null;
        Animal deer = null;
        try
        {
            WorkstationTests.Take(803, 1);
            trap = WorkstationTests.Place(803);
            var legHold = trap.GetModule<LegHoldTrapModule>();
            Input.SetKey(KeyCode.Mouse1, true);
            for (int i = 0; i < 30 && !legHold.IsActive; i++)
                Steps(1);
            Input.SetKey(KeyCode.Mouse1, false);
            Assert.True(legHold.IsActive);
            bait = EntityDamageTests.Place(802, trap.Position + new Vector3(0, 0.1f, 0));
            Input.SetKey(KeyCode.S, true);
            for (int i = 0; i < 200 && Vector3.Distance(g.Player.Position, trap.Position) < 16; i++)
                Steps(1);
            Input.SetKey(KeyCode.S, false);
            deer = PlaceAnimal(800, Surface(trap.Position + (trap.Position - g.Player.Position).normalized * 3));
            for (int i = 0; i < 300 && bait.World != null; i++)
                Steps(1);
            Assert.Null(bait.World);
            Assert.InRange(Vector3.Distance(deer.Position, bait.Position), 1.2f, 2f);
            Assert.False(legHold.IsActive);
            Assert.True(deer.IsTrapped());
            Assert.Equal(deer.Uid.Value, legHold.TrappedUnit);
        }
        finally
        {
            Input.SetKey(KeyCode.S, false);
            Remove(new[] { deer, bait, trap }.Where(e => e != null).ToArray());
        }
    }

    // A building block set in the world fills its cell of the occupancy structure, next to a cell left free; taken
    // away, it frees its cell again.
    static void OccupancyJob()
    {
        // On the building grid, as placing sets building pieces.
        Vector3 spot = Grid(Surface(g.Player.Position + new Vector3(-10, 0, 0)) + Vector3.up);
        var block = EntityDamageTests.Place(804, spot);
        var occupancy = CCollisionStructure.Instance;
        // The cell on the block's -x, +y, -z side of its pivot.
        Vector3 body = spot + new Vector3(-0.1875f, 0.1875f, -0.1875f);
        Assert.True(occupancy.IsFullSubvoxel(body));
        Assert.False(occupancy.IsFullSubvoxel(body + new Vector3(0, 0.375f, 0)));
        Remove(block);
        Assert.False(occupancy.IsFullSubvoxel(body));
    }

    // Blocks set side by side in one chunk are batched, as placing asks (PlaceLogic), into one mesh with their material under one root, their
    // own renderers turned off; taking one away takes it out of the batch and turns its renderers back on.
    static void MeshesJob()
    {
        Vector3 spot = Surface(g.Player.Position + new Vector3(-6, 0, 6)) + Vector3.up;
        var first = EntityDamageTests.Place(804, spot);
        var second = EntityDamageTests.Place(804, spot + new Vector3(0.375f, 0, 0));
        try
        {
            var batching = g.World.Engine.GetCombinedMeshManager();
            Steps(1);
            batching.CombineAll();
            Steps(2);
            Assert.True(batching.IsCombined(first));
            Assert.True(batching.IsCombined(second));
            Assert.Same(first.Transform.parent, second.Transform.parent);
            Assert.Equal(CombinedMeshManager.CombineMeshRootGOName, first.Transform.parent.name);
            Assert.NotNull(first.Transform.parent.Find("Mesh").GetComponent<MeshFilter>().sharedMesh);
            Assert.NotNull(first.Transform.parent.Find("Mesh").GetComponent<MeshRenderer>().sharedMaterial);
            Assert.False(first.GO.GetComponent<MeshRenderer>().enabled);
        }
        finally
        {
            Remove(first, second);
        }
    }

    // The player lies down in a bed beside it, held by the bed, and stands up out of it (it moves the player).
    static void BedsJob()
    {
        var bed = EntityDamageTests.Place(805, Surface(g.Player.Position + new Vector3(2, 0, 0)));
        var bedModule = bed.GetModule<BedModule>();
        try
        {
            CmdUseEntity.Fire(bed, bedModule.SelectAction(g.Player));
            Steps(3);
            Assert.Same(bedModule, g.Player.Anchor);
            Assert.Equal(g.Player.Uid, bedModule.Resident);
            Assert.Equal(MotionType.ANIMATION_LOCKED, g.Player.Motion.Type);
            Assert.True(g.Player.Script.ModelSpecification.LyingOnBedCollider.activeSelf);
            CmdStandUp.Fire();
            Steps(40);
            Assert.Null(g.Player.Anchor);
            Assert.Equal(Yuid.Empty, bedModule.Resident);
            Assert.False(g.Player.Script.ModelSpecification.LyingOnBedCollider.activeSelf);
        }
        finally
        {
            Remove(bed);
        }
    }

    // Killed while lying in a bed and brought back by the death panel's respawn, the player has left the bed, which is
    // free again.
    static void BedAfterDeathJob()
    {
        Vector3 start = g.Player.Position;
        // Stood up out of the bed of the job before, the player lands first.
        for (int i = 0; i < 100 && g.Player.Motion.Type != MotionType.WALK; i++)
            Steps(1);
        var bed = EntityDamageTests.Place(805, Surface(g.Player.Position + new Vector3(2, 0, 0)));
        var bedModule = bed.GetModule<BedModule>();
        try
        {
            CmdUseEntity.Fire(bed, bedModule.SelectAction(g.Player));
            Steps(3);
            Assert.Equal(g.Player.Uid, bedModule.Resident);
            ConsoleCommandProcessor.Process("/killme");
            Steps(2);
            typeof(g).Assembly.GetType("ylands.CmdDeathReaction").GetMethod("Fire_Respawn").Invoke(null, null);
            Steps(10);
            Assert.True(g.Player.IsAlive);
            Assert.Null(g.Player.Anchor);
            Assert.Equal(Yuid.Empty, bedModule.Resident);
        }
        finally
        {
            Remove(bed);
            // The respawn leaves the motion that the bed locked; the next job walks from where this one began.
            g.Player.Motion.Type = MotionType.WALK;
            g.Player.Relocate(start);
            Steps(10);
        }
    }

    [Fact]
    public void ThePlayerLiesInABedAndStandsUpOutOfIt() { Run("beds"); }

    [Fact]
    public void ABedLeftByDeathIsFreeAgain() { Run("bedAfterDeath"); }

    [Fact]
    public void ABuildingBlockFillsItsCellOfTheOccupancyStructureUntilItIsRemoved() { Run("occupancy"); }

    [Fact]
    public void BlocksSetSideBySideAreBatchedIntoOneMeshOfTheirChunk() { Run("meshes"); }

    [Fact]
    public void AnAnimalInThePlaySceneFleesFromThePlayerAndEatsFoodWhenHungry() { Run("animals"); }

    [Fact]
    public void BaitOnAnArmedLegHoldTrapLuresAnAnimalThatTheTrapThenHolds() { Run("traps"); }
}
