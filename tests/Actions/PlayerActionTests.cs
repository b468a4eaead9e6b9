using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Game.Tests.Starts;
using TerrainEngine;
using UnityEngine;
using Xunit;
using ylands;

// The player's actions (Definitions/Actions) as the player runs them in the play scene: the controller's use commands
// (CmdUseItem for the held item's action, CmdUseEntity for the focused entity's use) go through the player's input to
// the master, which checks, starts and ticks the action each frame until it finishes and changes the world. One hosted
// game runs every action's check (Play); each [Fact] reports its own.
[Collection("Engine")]
public class PlayerActionTests : IClassFixture<PlayerActionTests.Play>
{
    const int Dig = 701, Spawn = 703, Ignite = 704, FillHole = 705, AddTerrain = 706, TextInput = 710, LootAll = 712, Eat = 713, EmitEvt = 715;

    static readonly Dictionary<string, Action> Checks = new Dictionary<string, Action>();

    // Starts the hosted game once, with the test's entities (tools carrying the shipped actions, and the things they
    // are used on) beside the shipped definitions, and runs each check in it.
    public class Play
    {
        public readonly Dictionary<string, Exception> Results = new Dictionary<string, Exception>();

        public Play()
        {
            string definitions = null;
            PlaySceneTests.PlayFromMainMenu(new string[0], () =>
            {
                definitions = DefinitionsTests.NewDefinitions();
                AddDefinitions(definitions);
                DataSource.Reload();
                PlaySceneTests.HostNewYland();
            }, () =>
            {
                // The player comes down onto the ground first.
                Frames(() => g.Player.Motion.Type == MotionType.WALK);
                foreach (var check in Checks)
                {
                    try { check.Value(); Results[check.Key] = null; }
                    catch (Exception e) { Results[check.Key] = e; }
                }
            });
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }

    readonly Play _play;

    public PlayerActionTests(Play play)
    {
        _play = play;
    }

    void Verify(string name)
    {
        Exception e = _play.Results[name];
        if (e != null) ExceptionDispatchInfo.Capture(e).Throw();
    }

    static string Tool(int action, string payload = "")
    {
        return "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>10</MaxStackCount><AttackOverrideAction><Prototype>" + action +
            "</Prototype><Payload>" + (payload == "" ? "<object></object>" : payload) + "</Payload></AttackOverrideAction></object></entry>";
    }

    const string NoUses = "<Interactions><entries size=\"0\"></entries></Interactions>";

    static string Uses(int action)
    {
        return "<Interactions><entries size=\"1\"><entry><Action>" + action + "</Action><SupportedClass>EMPTY</SupportedClass></entry></entries></Interactions>";
    }

    static void AddDefinitions(string definitions)
    {
        const string stackable = "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>10</MaxStackCount></object></entry>";
        DefinitionsTests.AddEntity(definitions, 7300, "ACT_BERRY", stackable, NoUses);
        DefinitionsTests.AddEntity(definitions, 7301, "ACT_APPLE", stackable, Uses(Eat));
        DefinitionsTests.AddEntity(definitions, 7302, "ACT_CHEST", "<entry><object type=\"ylands.LootFacet\"><Loot><Item>7300</Item><Count>3</Count></Loot></object></entry>", Uses(LootAll));
        DefinitionsTests.AddEntity(definitions, 7303, "ACT_LEVER", "", Uses(EmitEvt));
        DefinitionsTests.AddEntity(definitions, 7305, "ACT_SIGN", "", Uses(TextInput));
        DefinitionsTests.AddEntity(definitions, 7306, "ACT_STONE", "", NoUses);
        DefinitionsTests.AddEntity(definitions, 7307, "ACT_SEEDS", Tool(Spawn,
            "<object type=\"YSpawnActionPayload\"><SpawnType>ENTITY</SpawnType><PrimaryID>7306</PrimaryID><SecondaryID>Ylands9/ACT_STONE</SecondaryID></object>"), NoUses);
        DefinitionsTests.AddEntity(definitions, 7308, "ACT_TORCH", Tool(Ignite), NoUses);
        DefinitionsTests.AddEntity(definitions, 7309, "ACT_SHOVEL", Tool(Dig), NoUses);
        DefinitionsTests.AddEntity(definitions, 7311, "ACT_FILLER", Tool(FillHole), NoUses);
        DefinitionsTests.AddEntity(definitions, 7312, "ACT_DIRT", Tool(AddTerrain, "<object type=\"YAddTerrainActionPayload\"><VoxelToAdd>1</VoxelToAdd></object>"), NoUses);
    }

    // Frames of the hosted game until done or 60 s.
    static void Frames(Func<bool> done)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < 60)
        {
            EngineLoop.Step(0.05f);
            System.Threading.Thread.Sleep(1);
        }
    }

    static EntityPrototype Proto(int id)
    {
        return g.DB.GetEntity(new AssetID(id));
    }

    // An entity of the prototype put into the world beside the player.
    static Entity Put(int id, Vector3 offset)
    {
        var proto = Proto(id);
        var entity = Entity.Create(proto, g.Player.Position + offset, Quaternion.identity, proto.WorldPrefabs[0]);
        g.SpawnStaticEntity(new SpawnJob(entity), true);
        return entity;
    }

    // One item of the prototype in the player's hands, and the terraforming previewer in the item's mode (as the
    // previewer matches it when the active item changes).
    static Item Hold(int id)
    {
        var item = g.Player.AddItem(g.DB.GetItem(new AssetID(id)), 1, InventoryChangeCause.CRAFT, true);
        g.Player._activeItem = item;
        g.Player.Script.Digging.MatchTerraformingModeWithActiveItem(false);
        return item;
    }

    static int Count(int id)
    {
        return g.Player.Inventory.CountStacks(g.DB.GetItem(new AssetID(id)));
    }

    static bool Idle()
    {
        return g.Player.ExecutingAction == null;
    }

    // The player uses the held item (the controller's primary action on an item that has an action).
    static void UseHeld()
    {
        CmdUseItem.Fire(g.Player.ActiveItem, true);
        Frames(() => !Idle());
        Frames(Idle);
    }

    // The player uses the entity (the controller's secondary action on the focused entity's use).
    static void UseEntity(Entity entity, int action)
    {
        CmdUseEntity.Fire(entity, g.DB.GetAction(new AssetID(action)));
        Frames(() => !Idle());
        Frames(Idle);
    }

    static PlayerActionTests()
    {
        Checks["Dig"] = () =>
        {
            float[] fill = Terraform(7309, 0f);
            Assert.True(fill[1] < fill[0]);
        };
        Checks["AddTerrain"] = () =>
        {
            float[] fill = Terraform(7312, 90f);
            Assert.True(fill[1] > fill[0]);
        };
        Checks["FillHole"] = () =>
        {
            Hold(7311);
            Transform tr = g.Player.Transform;
            Vector3 ahead = tr.position + tr.forward * 2f;
            TerrainBlock block = g.World.Engine.GetBlockFromWorldPosition(ahead);
            VectorI3 v = block.GetVoxelFromWorldPosition(ahead);
            UseHeld();
            Frames(() => Math.Abs(block.GetFloat(v.x, v.y + 2, v.z, true) - 0.5f) < 0.01f);
            for (int y = -1; y <= 2; y++)
                Assert.InRange(block.GetFloat(v.x, v.y + y, v.z, true), 0.49f, 0.51f);
        };
        Checks["Eat"] = () =>
        {
            var apple = Put(7301, new Vector3(1, 0, 0));
            UseEntity(apple, Eat);
            Assert.Null(apple.World);
        };
        Checks["LootAll"] = () =>
        {
            var chest = Put(7302, new Vector3(-1, 0, 0));
            int before = Count(7300);
            UseEntity(chest, LootAll);
            Assert.True(Count(7300) >= before + 3);
            Assert.Null(chest.GetModule<LootModule>());
        };
        Checks["EmitEvt"] = () =>
        {
            var lever = Put(7303, new Vector3(0, 0, 1));
            var heard = new List<string>();
            lever.AddEventHandler(new EntityEventHandler((name, data, user) => { heard.Add(name); return false; }, null));
            UseEntity(lever, EmitEvt);
            Assert.Contains("used", heard);
        };
        Checks["TextInput"] = () =>
        {
            var sign = Put(7305, new Vector3(0, 0, -1));
            var queries = (System.Collections.IDictionary)typeof(QueryUserInput).GetField("_queries", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            int before = queries.Count;
            UseEntity(sign, TextInput);
            Assert.Equal(before + 1, queries.Count);
        };
        Checks["Spawn"] = () =>
        {
            Hold(7307);
            UseHeld();
            Assert.Contains(g.World._entities.Values, e => e.Prototype.ID == new AssetID(7306));
        };
        Checks["Ignite"] = () =>
        {
            Hold(7308);
            UseHeld();
            Assert.Contains(g.World._entities.Values, e => e.Prototype.ID == new AssetID(7308) && e.GetModule<Item>() != null && e.Position != g.Player.Position);
        };
    }

    // The player looks down at the ground in the given direction, and the terraforming previewer aims at it (as the
    // terraforming gizmo's display does each frame for the local player).
    static CActorDigging Aim(float yaw)
    {
        g.Player.AimPitch_X = 50f;
        g.Player.AimYaw_Y = yaw;
        CActorDigging digging = g.Player.Script.Digging;
        digging.RaycastTerrain();
        Assert.True(digging.DiggPosValid);
        return digging;
    }

    // The volume of the voxels around v, from dy below to dy above it.
    static float Fill(TerrainBlock block, VectorI3 v, int dy = 1)
    {
        float sum = 0f;
        for (int x = -1; x <= 1; x++)
            for (int y = -dy; y <= dy; y++)
                for (int z = -1; z <= 1; z++)
                    sum += block.GetFloat(v.x + x, v.y + y, v.z + z, true);
        return sum;
    }

    // Uses the held tool on the aimed ground and runs frames until the terrain edit is flushed; returns the ground's
    // volume around the target before and after.
    static float[] Terraform(int tool, float yaw, int dy = 1)
    {
        Hold(tool);
        CActorDigging digging = Aim(yaw);
        TerrainBlock block = digging.DigBlock;
        VectorI3 target = digging.DigTarget;
        float before = Fill(block, target, dy);
        UseHeld();
        Frames(() => Math.Abs(Fill(block, target, dy) - before) > 0.01f);
        return new[] { before, Fill(block, target, dy) };
    }

    [Fact] public void EatingFoodTakesItOutOfTheWorld() { Verify("Eat"); }
    [Fact] public void LootingAllPutsTheLootIntoTheInventory() { Verify("LootAll"); }
    [Fact] public void UsingAnEntitySendsItTheActionsEvent() { Verify("EmitEvt"); }
    [Fact] public void WritingOnASignAsksThePlayerForTheText() { Verify("TextInput"); }
    [Fact] public void SpawningPutsTheEntityOnTheGroundAhead() { Verify("Spawn"); }
    [Fact] public void DiggingTakesGroundAway() { Verify("Dig"); }
    [Fact] public void AddingTerrainPutsGroundOnTheAimedSpot() { Verify("AddTerrain"); }
    [Fact] public void FillingAHoleSetsTheColumnAhead() { Verify("FillHole"); }
    [Fact] public void IgnitingPlacesTheHeldItemOnTheGroundAhead() { Verify("Ignite"); }
}
