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
// game runs every action's check (Play), and those of the player's glow light and of a tree cut down; each [Fact]
// reports its own.
[Collection("Engine")]
public class PlayerActionTests : IClassFixture<PlayerActionTests.Play>
{
    const int Dig = 701, Spawn = 703, Ignite = 704, FillHole = 705, AddTerrain = 706, Harvest = 707, Hole = 708, TextInput = 710,
        LootAll = 712, Transmute = 714, EmitEvt = 715, Flat = 702, Fish = 711;

    static readonly Dictionary<string, Action> Checks = new Dictionary<string, Action>();

    // Starts the hosted game once, with the shipped definitions (tools carrying the shipped actions, and the things they
    // are used on), and runs each check in it.
    public class Play
    {
        public readonly Dictionary<string, Exception> Results = new Dictionary<string, Exception>();

        public Play()
        {
            PlaySceneTests.PlayFromMainMenu(new string[0], PlaySceneTests.HostNewYland, () =>
            {
                // The player comes down onto the ground first.
                Frames(() => g.Player.Motion.Type == MotionType.WALK);
                foreach (var check in Checks)
                {
                    // Each on the ground, with no action of the one before running.
                    Frames(() => g.Player.Motion.Type == MotionType.WALK && Idle());
                    try { check.Value(); Results[check.Key] = null; }
                    catch (Exception e) { Results[check.Key] = e; }
                }
            });
            try { Ended(); Results["Ended"] = null; }
            catch (Exception e) { Results["Ended"] = e; }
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

    // Frames of the hosted game until done or 2 min.
    static void Frames(Func<bool> done)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < 120)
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

    // One item of the prototype in the player's hands: put into the active hotbar slot (as the player drags it there),
    // and the terraforming previewer in the item's mode (as the previewer matches it when the active item changes).
    static Item Hold(int id)
    {
        var item = g.Player.AddItem(g.DB.GetItem(new AssetID(id)), 1, InventoryChangeCause.CRAFT, true);
        CmdHotbarSet.Fire(new HotbarSlotData(item), g.Player.GetActiveHotbarSlotIndex(), true, true);
        Frames(() => g.Player.ActiveItem == item);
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
        Checks["Eat"] = () =>
        {
            // The apple placed from the hand with a click, looking down at the ground ahead, and aimed at there; a hungry player
            // (sated, its hunger value is at its top) holds the use key on it: it raises the value by its payload's 20.
            Game.Tests.Gui.GuiPanelTests.WaitForPlay();
            WorkstationTests.Frames(15); // the camera's blend from the loading screen (1 s), which takes no turn, ends
            Game.Tests.Gui.GuiPanelTests.WithPlaced(2756, apple =>
            {
                g.Player.UModStateValue(YUnitState.HUNGER, -50);
                float hunger = g.Player.GetStateValue(YUnitState.HUNGER).Current;
                Input.SetKey(KeyCode.Mouse1, true);
                try { WorkstationTests.Until(() => apple.World == null); }
                finally { Input.SetKey(KeyCode.Mouse1, false); }
                Assert.InRange(g.Player.GetStateValue(YUnitState.HUNGER).Current - hunger, 19.5f, 20f);
            });
        };
        Checks["LootAll"] = () =>
        {
            var chest = Put(2731, new Vector3(-1, 0, 0));
            int before = Count(801);
            UseEntity(chest, LootAll);
            Assert.True(Count(801) >= before + 3);
            Assert.Null(chest.GetModule<LootModule>());
        };
        Checks["EmitEvt"] = () =>
        {
            var lever = Put(2742, new Vector3(0, 0, 1));
            var heard = new List<string>();
            lever.AddEventHandler(new EntityEventHandler((name, data, user) => { heard.Add(name); return false; }, null));
            UseEntity(lever, EmitEvt);
            Assert.Contains("used", heard);
        };
        Checks["TextInput"] = () =>
        {
            var sign = Put(2743, new Vector3(0, 0, -1));
            // Of no duration, the action ends in the frame it starts, having put its query: the prompt asks for the text.
            CmdUseEntity.Fire(sign, g.DB.GetAction(new AssetID(TextInput)));
            PlaySceneTests.Answer("To the mill");
            Assert.Equal("To the mill", sign.GetSignPostText());
        };
        Checks["Harvest"] = () =>
        {
            var sickle = Hold(2732);
            var heard = new List<string>();
            sickle.Entity.AddEventHandler(new EntityEventHandler((name, data, user) => { heard.Add(name); return false; }, null));
            int before = Count(2701);
            UseHeld();
            Assert.True(Count(2701) >= before + 2);
            Assert.True(heard.Contains("harvested"), "active " + ReferenceEquals(g.Player.ActiveItem, sickle) + " " + g.Player.ActiveItem + " target " + g.DB.GetAction(new AssetID(Harvest)).AllowedTargets);
        };
        Checks["Spawn"] = () =>
        {
            // The seeds plant the bush chain's small bush.
            Hold(2723);
            UseHeld();
            Assert.Contains(g.World._entities.Values, e => e.Prototype.ID == new AssetID(2721));
        };
        Checks["Ignite"] = () =>
        {
            Hold(2736);
            UseHeld();
            Assert.Contains(g.World._entities.Values, e => e.Prototype.ID == new AssetID(2736) && e.GetModule<Item>() != null && e.Position != g.Player.Position);
        };
        Checks["AddTerrain"] = () =>
        {
            float[] fill = Terraform(2741, 90f);
            Assert.True(fill[1] > fill[0]);
        };
        Checks["FillHole"] = () =>
        {
            Hold(2738);
            Transform tr = g.Player.Transform;
            Vector3 ahead = tr.position + tr.forward * 2f;
            TerrainBlock block = g.World.Engine.GetBlockFromWorldPosition(ahead);
            VectorI3 v = block.GetVoxelFromWorldPosition(ahead);
            UseHeld();
            Frames(() => Math.Abs(block.GetFloat(v.x, v.y + 2, v.z, true) - 0.5f) < 0.01f);
            for (int y = -1; y <= 2; y++)
                Assert.InRange(block.GetFloat(v.x, v.y + y, v.z, true), 0.49f, 0.51f);
        };
        Checks["Hole"] = () =>
        {
            float[] fill = Terraform(2739, 180f, 2);
            Assert.True(fill[1] < fill[0], "hole " + fill[0] + " -> " + fill[1]);
        };
        Checks["Dig"] = () =>
        {
            // The dig's flush (its loot read from the voxels dug) logs no exception.
            var error = Console.Error;
            var log = new System.IO.StringWriter();
            Console.SetError(log);
            float[] fill;
            try { fill = Terraform(2737, 0f); }
            finally { Console.SetError(error); error.Write(log); }
            Assert.True(fill[1] < fill[0], "dig " + fill[0] + " -> " + fill[1]);
            Assert.DoesNotContain("Exception", log.ToString());
        };
        Checks["Transmute"] = () =>
        {
            Hold(2734);
            Aim(0f);
            Transform tr = g.Player.Transform;
            Vector3 ahead = tr.position + tr.forward;
            TerrainBlock block = g.World.Engine.GetBlockFromWorldPosition(ahead);
            VectorI3 v = block.GetVoxelFromWorldPosition(ahead);
            // The land's top layer is dirt (the shipped voxel 9): some in the column ahead (the voxel ahead, the one above
            // and the one below it).
            Func<byte, int> column = type => Enumerable.Range(-1, 3).Count(y => block.GetByte(v.x, v.y + y, v.z, true) == type);
            int dirty = column(9);
            Assert.True(dirty > 0);
            UseHeld();
            Frames(() => column(10) == dirty);
            Assert.Equal(dirty, column(10));
            Assert.Equal(0, column(9));
        };
        Checks["Fish"] = () =>
        {
            Transform tr = g.Player.Transform;
            Vector3 ashore = tr.position;
            Hold(2735);
            // The coast: the nearest place from which the player, facing one of eight ways, faces water (as the action checks it).
            Vector3 coast = Vector3.zero;
            float yaw = 0f;
            for (int s = 0; s < 150 && coast == Vector3.zero; s++)
                for (yaw = 0f; yaw < 360f; yaw += 45f)
                {
                    Vector3 dir = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
                    if (WaterUtil.IsFacingWater(g.World.Engine, ashore + dir * s, dir, 1.5f, 2, 10)) { coast = ashore + dir * s; break; }
                }
            Assert.NotEqual(Vector3.zero, coast);
            try
            {
                g.Player.RelocateAndOrientate(coast, new Vector3(0f, yaw, 0f), true);
                Turn(yaw);
                Game.Tests.Gui.GuiPanelTests.Look(30); // at the water ahead
                // Casts until a fish bites (six casts of ten do).
                for (int cast = 0; cast < 12 && !g.World._entities.Values.Any(e => e.Prototype.ID == new AssetID(3199)); cast++)
                    UseHeld();
                Assert.Contains(g.World._entities.Values, e => e.Prototype.ID == new AssetID(3199) && e.GetModule<Item>() != null);
            }
            finally
            {
                g.Player.RelocateAndOrientate(ashore, g.Player.EulerAngles, true);
            }
        };
        Checks["Terraformer"] = () =>
        {
            float[] fill = Terraform(22, 135f, 1, item =>
            {
                YUltraTerraformer terraformer = item.GetUltraTerraformer();
                terraformer.MorphMode = UltraTerraformingContext.Mode.RemoveVolume;
                terraformer.MorphShape = UltraTerraformingContext.Shape.Sphere;
                terraformer.MorphSize = 2f;
            });
            Assert.True(fill[1] < fill[0], "terraformer " + fill[0] + " -> " + fill[1]);
        };
        Checks["Glow"] = () =>
        {
            Light light = g.Player.Transform.FindChild("Cube light").GetComponent<Light>();
            g.Player._ModTransientAttribute(PlayerAttribute.LIGHT_GLOW, 1f);
            try
            {
                // The light modifier fades it in each frame to the strength and reach the sun's light gives it.
                Frames(() => light.enabled && light.range >= 20f);
                Assert.True(light.enabled);
                Assert.True(light.intensity > 0f && light.range >= 20f, light.intensity + " " + light.range);
            }
            finally
            {
                g.Player._ModTransientAttribute(PlayerAttribute.LIGHT_GLOW, -1f);
            }
            Frames(() => !light.enabled);
            Assert.False(light.enabled);
        };
        Checks["Tree"] = () =>
        {
            Entity tree = Put(2733, new Vector3(3, 0, 3));
            // The last blow pushes the tree over with its damage.
            tree.UReceiveDamage(10f, g.Player, DamageCause.HIT_BY_ACTOR, DamageType.Pure);
            Entity trunk = g.World._entities.Values.First(e => e.Prototype.ID == new AssetID(2733));
            Assert.Null(tree.World);
            Assert.Equal(TreeModule.TreeState.FALLEN, trunk.GetModule<TreeModule>().State);
            Rigidbody body = trunk.GO.GetComponent<Rigidbody>();
            Assert.True(body.angularVelocity != Vector3.zero, "push " + body.velocity + " " + body.angularVelocity);
            Assert.Equal(g.Constant.LayerFallingTree, trunk.GO.layer);
            // Once it lies at rest (three seconds into its fall on), the master sends the trunk's pose and the fall ends.
            for (int i = 0; i < 60 && trunk.GO.GetComponent<CFallingTree>() != null; i++)
                EngineLoop.Step(0.25f);
            Assert.Null(trunk.GO.GetComponent<CFallingTree>());
            Assert.Equal(g.Constant.LayerStaticInteractive, trunk.GO.layer);
            // A fallen trunk hit again breaks into its wood.
            int before = g.World._entities.Values.Count(e => e.Prototype.ID == new AssetID(2701));
            trunk.UReceiveDamage(100f, g.Player, DamageCause.HIT_BY_ACTOR, DamageType.Pure);
            Assert.Null(trunk.World);
            Assert.True(g.World._entities.Values.Count(e => e.Prototype.ID == new AssetID(2701)) > before);
        };
        // Last, as it changes the player's capsule.
        Checks["Flat"] = () =>
        {
            Hold(2740);
            // The bush the seeds planted (grown by now, a box the player may stand on) is taken away first.
            g.World._entities.Values.Where(e => e.Prototype.ID == new AssetID(2721) || e.Prototype.ID == new AssetID(2722)).ToList().ForEach(e => e.Destroy());
            // The player, able to fly, taps jump twice and flies; losing the skill, it leaves fly mode and falls back
            // onto the ground on the capsule the game gives it then, its centre 0.8 over the player's origin, so that
            // the origin's voxel (which the flatten takes for the feet's) is the ground's top voxel.
            CharacterController capsule = g.Player.CharacterController;
            Vector3 centre = capsule.center;
            KeyCode jump = KeyboardBindings.Instance.Get(ActionTrigger.JUMP).Primary.Key.AsKeyCode();
            g.Player._ModTransientAttribute(PlayerAttribute.FLYING, 1f);
            try
            {
                foreach (bool down in new[] { true, false, true, false })
                {
                    Input.SetKey(jump, down);
                    EngineLoop.Step(0.05f);
                }
                Frames(() => g.Player.Motion.Type == MotionType.FLY);
                Assert.Equal(MotionType.FLY, g.Player.Motion.Type);
                g.Player._ModTransientAttribute(PlayerAttribute.FLYING, -1f);
                Frames(() => g.Player.Motion.Type == MotionType.WALK);
                CActorDigging digging = Aim(270f);
                TerrainBlock block = digging.DigBlock;
                VectorI3 t = digging.DigTarget;
                VectorI3 feet = g.Player.ResidentBlockVoxel;
                // A thin layer (below the surface's level) on the aimed ground, over the level of the player's feet.
                using (var layer = DirectTerrainModificationSource.New(block, VoxelModificationType.SET_TYPE_SET_VOLUME, default(VoxelModificationPayload)))
                    layer.Add(t.x, feet.y + 1, t.z, block.GetByte(t.x, feet.y - 1, t.z), 0.3f);
                Frames(() => block.GetFloat(t.x, feet.y + 1, t.z) > 0f);
                Assert.True(block.GetFloat(t.x, feet.y + 1, t.z) > 0f);
                UseHeld();
                Frames(() => block.GetFloat(t.x, feet.y + 1, t.z) == 0f);
                Assert.Equal(0f, block.GetFloat(t.x, feet.y + 1, t.z));
                // The aimed ground is cut to the fill of the voxel the player stands in.
                Assert.Equal(g.Player.ResidentTerrainBlock.GetFloat(feet.x, feet.y, feet.z), block.GetFloat(t.x, feet.y, t.z), 2);
            }
            finally
            {
                if (g.Player.HasPassiveSkill(PlayerAttribute.FLYING)) g.Player._ModTransientAttribute(PlayerAttribute.FLYING, -1f);
                capsule.center = centre;
                g.Player.RelocateAndOrientate(g.Player.Position + Vector3.up, g.Player.EulerAngles, true);
            }
        };
    }

    // Once the session has ended, what outlives it keeps none of its world (a process that plays one session after another
    // would keep them all): the canvas has left the static event that its start joined, the hotbar's recipe counter, the
    // player control and the placing preview have left the player change, and the flatten's and the terraformer's
    // generators are back in their pools with no block.
    static void Ended()
    {
        Assert.DoesNotContain(ylands.gui.YGUICanvas.OnTrialPanelToggled.GetInvocationList(), d => d.Target is ylands.gui.YGUICanvas);
        Assert.DoesNotContain(LocalCallbacks.OnPlayerChange.GetInvocationList(), d => d.Target != null && new[] { "HotbarRecipeAvailability", "CActorPlayerControl", "CPlacingPreviewMode" }.Contains(d.Target.GetType().Name));
        foreach (string[] pooled in new[] { new[] { "YFlatAction+FlattenBatchGenerator", "block", "pivotBlock" },
            new[] { "ylands.YUltraTerraformAction+BatchGenerator", "_info.block", "_info.firstVoxelBlock" } })
        {
            Type pool = typeof(GlobalThreadSafePool<>).MakeGenericType(typeof(g).Assembly.GetType(pooled[0]));
            object generator = pool.GetMethod("Acquire").Invoke(null, null);
            foreach (string path in pooled.Skip(1))
            {
                object value = generator;
                foreach (string field in path.Split('.'))
                    value = value.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).GetValue(value);
                Assert.Null(value);
            }
            pool.GetMethod("Release").Invoke(null, new[] { generator });
        }
    }

    // The player turns the camera as the mouse does (whose angles the player's input carries as the aim) to the given
    // direction and looks down at the ground there, and the terraforming gizmo's display aims the previewer there in the frame.
    static CActorDigging Aim(float yaw)
    {
        CActorDigging digging = g.Player.Script.Digging;
        Turn(yaw);
        for (float pitch = 50f; pitch <= 70f; pitch += 10f)
        {
            Game.Tests.Gui.GuiPanelTests.Look(pitch);
            EngineLoop.Step(0.05f);
            if (digging.DiggPosValid && Mathf.Abs(Mathf.DeltaAngle(g.Player.AimYaw_Y, yaw)) < 1f)
                break;
        }
        Assert.True(digging.DiggPosValid, "aim " + g.Player.AimPitch_X + " " + g.Player.AimYaw_Y + " from " + g.Player.Position);
        return digging;
    }

    // The camera turned as the mouse turns it to the given direction.
    static void Turn(float yaw)
    {
        CCamera camera = g.CameraMgr.activeCamera;
        camera.Rotate(new Vector3(Mathf.DeltaAngle(camera.transform.eulerAngles.y, yaw), 0f, 0f), true, true);
    }

    // The volume of the voxels around v, from dy below to dy above it.
    static float Fill(TerrainBlock block, VectorI3 v, int dy = 1)
    {
        float sum = 0f;
        for (int x = -1; x <= 1; x++)
            for (int y = -dy; y <= dy; y++)
                for (int z = -1; z <= 1; z++)
                    sum += block.GetFloat(v.x + x, v.y + y, v.z + z);
        return sum;
    }

    // Uses the held tool on the aimed ground and runs frames until the terrain edit is flushed; returns the ground's
    // volume around the target before and after.
    static float[] Terraform(int tool, float yaw, int dy = 1, Action<Item> set = null)
    {
        Item item = Hold(tool);
        if (set != null) set(item);
        CActorDigging digging = Aim(yaw);
        TerrainBlock block = digging.DigBlock;
        VectorI3 target = digging.DigTarget;
        float before = Fill(block, target, dy);
        UseHeld();
        Frames(() => Math.Abs(Fill(block, target, dy) - before) > 0.01f);
        return new[] { before, Fill(block, target, dy) };
    }

    [Fact] public void EatingFoodTakesItOutOfTheWorldAndFeeds() { Verify("Eat"); }
    [Fact] public void LootingAllPutsTheLootIntoTheInventory() { Verify("LootAll"); }
    [Fact] public void UsingAnEntitySendsItTheActionsEvent() { Verify("EmitEvt"); }
    [Fact] public void WritingOnASignAsksThePlayerForTheText() { Verify("TextInput"); }
    [Fact] public void SpawningPutsTheEntityOnTheGroundAhead() { Verify("Spawn"); }
    [Fact] public void DiggingTakesGroundAway() { Verify("Dig"); }
    [Fact] public void AddingTerrainPutsGroundOnTheAimedSpot() { Verify("AddTerrain"); }
    [Fact] public void FillingAHoleSetsTheColumnAhead() { Verify("FillHole"); }
    [Fact] public void HoleToolTakesAColumnOfGroundAway() { Verify("Hole"); }
    [Fact] public void TransmutingTurnsDirtAheadIntoGrass() { Verify("Transmute"); }
    [Fact] public void HarvestingGivesTheProductsAndTellsTheTool() { Verify("Harvest"); }
    [Fact] public void IgnitingPlacesTheHeldItemOnTheGroundAhead() { Verify("Ignite"); }
    [Fact] public void FlatteningCutsTheAimedGroundToThePlayersLevel() { Verify("Flat"); }
    [Fact] public void FishingAtTheCoastCatchesAFish() { Verify("Fish"); }
    [Fact] public void TerraformerClickRemovesTheAimedGround() { Verify("Terraformer"); }
    [Fact] public void GlowAttributeFadesThePlayersLightInAndOut() { Verify("Glow"); }
    [Fact] public void CutTreeFallsAndBreaksIntoItsWood() { Verify("Tree"); }
    [Fact] public void AnEndedSessionLeavesNothingThatKeepsItsWorld() { Verify("Ended"); }
}
