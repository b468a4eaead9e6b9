using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;
using Xunit;
using ylands;
using PlaySceneTests = Game.Tests.Starts.PlaySceneTests;

// The jobs that need a hosted game of a newly generated yland (PlaySceneTests.HostNewYland) share one start, those of
// other classes too (PlaySceneTests', BuildingTests', WorldJobsTests', HudTests', CombatTests', WorkstationTests', SpawnChainTests'): the first test that asks
// plays the game and runs every job's check in it, one after the other, each leaving the player ashore where it came in;
// each test then reports its own job's outcome.
[Collection("Engine")]
public class HostedGameTests
{
    static Dictionary<string, Exception> s_Outcomes;
    internal static Vector3 s_Ashore;

    internal static void Check(string job)
    {
        if (s_Outcomes == null)
        {
            var outcomes = new Dictionary<string, Exception>();
            var jobs = new List<KeyValuePair<string, Action>>
            {
                new KeyValuePair<string, Action>("ready", Game.Tests.Starts.PlaySceneTests.NewWorldIsReady),
                new KeyValuePair<string, Action>("walk", Walk),
                new KeyValuePair<string, Action>("pause", Game.Tests.Gui.HudTests.PauseKeyOpensPauseMenu),
                new KeyValuePair<string, Action>("catalogue", Game.Tests.Gui.HudTests.CatalogueTab),
                new KeyValuePair<string, Action>("hotbar", Game.Tests.Gui.HudTests.HotbarKeys),
                new KeyValuePair<string, Action>("terramorph", Terramorph),
                new KeyValuePair<string, Action>("remove", Game.Tests.Building.BuildingTests.RemovingStroke),
                new KeyValuePair<string, Action>("ticks", Game.Tests.World.WorldJobsTests.CharacterTicks),
                new KeyValuePair<string, Action>("dismount", Dismount),
                new KeyValuePair<string, Action>("swim", Swim),
                new KeyValuePair<string, Action>("terrain", Game.Tests.World.WorldJobsTests.TerrainColoursAndBlocksAroundThePlayer),
                new KeyValuePair<string, Action>("loom", WorkstationTests.Loom),
                new KeyValuePair<string, Action>("seeds", SpawnChainTests.Seeds),
                new KeyValuePair<string, Action>("longmove", LongMove),
            };
            // CombatTests' jobs come before the long move, whose fall from the sky hurts the player, but for the last two: the
            // new character (which takes over from the fallen player) and the exit, which ends the game.
            for (int i = 0; i < CombatTests.Jobs.Length; i++)
            {
                Action<Player> each = CombatTests.Jobs[i];
                jobs.Insert(i < CombatTests.Jobs.Length - 2 ? jobs.Count - 1 : jobs.Count, new KeyValuePair<string, Action>(each.Method.Name, () => CombatTests.Run(each)));
            }
            PlaySceneTests.PlayFromMainMenu(new string[0], PlaySceneTests.HostNewYland, () =>
            {
                // The simulation starts once the loading screen has been shown for two seconds of real time.
                Until(() => g.World.bSimulating, 30);
                // The new player may still be coming down onto the beach: the place ashore is where it stands.
                Until(() => g.Player.Motion.Type == MotionType.WALK, 20);
                s_Ashore = g.Player.Position;
                // A tutorial hint on the first hurt opens the codex panel, which the play scene's canvas does not have.
                bool hints = CvarShowTutHints.Value;
                CvarShowTutHints.Value = false;
                // The blocks ashore and below them: a job may leave them unloaded (the terrain job's move away does).
                VectorI3 ashore = TerrainInformation.GetBlockFromWorldPositionStatic(s_Ashore);
                Func<bool> built = () => g.World.Engine.IsBlockBuilt(ashore) && g.World.Engine.IsBlockBuilt(ashore + new VectorI3(0, -1, 0));
                foreach (var pair in jobs)
                {
                    // Each job starts with the player standing on the ground, its blocks built again.
                    try { Until(() => g.Player.Motion.Type == MotionType.WALK && built(), 20); pair.Value(); outcomes[pair.Key] = null; }
                    catch (Exception e) { outcomes[pair.Key] = e; }
                    finally { if (g.Player != null) g.Player.RelocateAndOrientate(s_Ashore, g.Player.EulerAngles, true); Frames(5); }
                }
                CvarShowTutHints.Value = hints;
            });
            s_Outcomes = outcomes;
        }
        if (s_Outcomes[job] != null)
            throw new Exception(job + " failed", s_Outcomes[job]);
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            EngineLoop.Step(0.1f);
    }

    // Frames until the condition holds or the seconds have passed.
    static void Until(Func<bool> done, double seconds)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds)
        {
            EngineLoop.Step(0.1f);
            System.Threading.Thread.Sleep(10);
        }
    }

    // The ground in the 3 x 3 x 3 voxels around a voxel, and how many of them are ore (voxel 3).
    static float Ground(TerrainBlock block, VectorI3 voxel, out int ore)
    {
        float sum = 0f;
        ore = 0;
        for (int x = -1; x <= 1; x++)
            for (int y = -1; y <= 1; y++)
                for (int z = -1; z <= 1; z++)
                {
                    sum += block.GetFloat(voxel.x + x, voxel.y + y, voxel.z + z, true);
                    if (block.GetByte(voxel.x + x, voxel.y + y, voxel.z + z, true) == 3) ore++;
                }
        return sum;
    }

    // The player holding the shipped terraformer, set to ore, makes a stroke in each of its other modes on the ground
    // beside it (the batch YUltraTerraformAction makes of the aimed spot, through the world engine's modification
    // interface): painting turns the ground there to ore without adding any, adding raises ore ground, smoothing
    // reshapes that bump, and flattening takes down a bump added beside it.
    static void Terramorph()
    {
        Player player = g.Player;
        var item = player.AddItem(g.DB.GetItem(new AssetID(22)), 1, InventoryChangeCause.LOOT_MANUAL, true);
        var terraformer = item.GetUltraTerraformer();
        terraformer.MorphShape = UltraTerraformingContext.Shape.Sphere;
        terraformer.MorphSize = 2f;
        terraformer.MorphVoxelType = new AssetID(3);
        player.SetActiveItem(item);
        var instigator = new PlayerTerraformerInstigator(player);
        var batch = typeof(g).Assembly.GetType("ylands.YUltraTerraformAction+BatchGenerator").GetMethod("Acquire");

        // One stroke at x beside the player; frames run until the ground there has changed as expected (or 20 s).
        void Stroke(UltraTerraformingContext.Mode mode, int x, Func<float, float, int, int, bool> done)
        {
            terraformer.MorphMode = mode;
            TerraformingInfo info = null;
            RaycastHit hit = default(RaycastHit);
            var ray = new Ray(player.Position + new Vector3(x, 30, 0), Vector3.down);
            Assert.True(CActorDigging.RaycastTerrain(g.World.Engine, ray, 60f, ref info, new UltraTerraformingContext(instigator), ref hit));
            float before = Ground(info.block, info.voxel, out int oreBefore), after = before;
            int oreAfter = oreBefore;
            g.World.Engine.GetModificationInterface().EnqueueModificationGenerator((ITerrainModificationSource)batch.Invoke(null, new object[] { info, instigator }));
            Until(() => done(before, after = Ground(info.block, info.voxel, out oreAfter), oreBefore, oreAfter), 20);
            Assert.True(done(before, after, oreBefore, oreAfter), mode + ": ground " + before + " -> " + after + ", ore " + oreBefore + " -> " + oreAfter);
        }

        Stroke(UltraTerraformingContext.Mode.Paint, 5, (before, after, oreBefore, oreAfter) => oreAfter > oreBefore && after == before);
        Stroke(UltraTerraformingContext.Mode.AddVolume, -5, (before, after, oreBefore, oreAfter) => after > before && oreAfter > oreBefore);
        Stroke(UltraTerraformingContext.Mode.Smooth, -5, (before, after, oreBefore, oreAfter) => after != before);
        Stroke(UltraTerraformingContext.Mode.AddVolume, 9, (before, after, oreBefore, oreAfter) => after > before);
        Stroke(UltraTerraformingContext.Mode.Flat, 9, (before, after, oreBefore, oreAfter) => after < before);
    }

    [Fact]
    public void TerraformerPaintsAddsSmoothsAndFlattensTheGround() { Check("terramorph"); }

    // The player riding its tamed horse presses the dismount key: the dismount state takes it off the horse and puts
    // it down where the horse stands, the dismount clip's end event ends the state in about the clip's 1.5 s (the
    // player moves freely again, standing on the ground) and the horse can be mounted again.
    static void Dismount()
    {
        var prototype = g.DB.GetEntity(new AssetID(8803));
        var horse = (Animal)Entity.Create(prototype, g.Player.Position + new Vector3(-2, 0, 0), Quaternion.identity, prototype.WorldPrefabs[0]);
        g.SpawnStaticEntity(new SpawnJob(horse) { DoNotElevateInitPosition = true }, true);
        if (horse.GO == null)
            horse.UAssignGO();
        var mount = horse.GetModule<MountModule>();
        try
        {
            WuHorseSetDomesticationLevel.Fire(horse, g.Player, 60);
            PlaySceneTests.Answer("Blaze"); // the tamed horse's name
            Assert.True(horse.SelectAction(g.Player, out YAction action));
            CmdUseEntity.Fire(horse, action);
            Until(() => mount.Motion.Type == MountMotionType.GROUNDED, 10);
            Assert.Same(mount, g.Player.GetMount());

            KeyCode key = KeyboardBindings.Instance.Get(ActionTrigger.DISMOUNT).Primary.Key.AsKeyCode();
            Input.SetKey(key, true);
            try { Frames(3); }
            finally { Input.SetKey(key, false); }
            Assert.IsType<GracefulDismountPlayerState>(g.Player.TemporaryState);
            Assert.Null(g.Player.GetMount());
            // Put down where the horse stands (its model has no dismount point).
            Assert.True(new Vector2(g.Player.Position.x - horse.Position.x, g.Player.Position.z - horse.Position.z).magnitude < 0.5f);
            Frames(10);
            Assert.NotNull(g.Player.TemporaryState);
            Frames(10);
            Assert.Null(g.Player.TemporaryState);
            Assert.NotEqual(MotionType.ANIMATION_LOCKED, g.Player.Motion.Type);
            Assert.True(mount.IsCurrentlyMountable());
            // 2 s later it stands on the ground.
            Frames(20);
            Vector3 at = g.Player.Position;
            RaycastHit hit;
            Assert.True(Physics.Raycast(at + Vector3.up * 3f, Vector3.down, out hit, 50f, g.Constant.LayerTerrainMask) && Mathf.Abs(at.y - hit.point.y) < 0.15f, at + " " + hit.point);
        }
        finally
        {
            horse.Destroy();
        }
    }

    [Fact]
    public void ThePlayerStepsDownFromItsHorse() { Check("dismount"); }

    // The player put into the sea off the yland's shore (the nearest spot within 100 units where the water is deep
    // enough to swim) swims there.
    static void Swim()
    {
        Vector3? sea = null;
        for (int d = 10; d <= 100 && sea == null; d += 10)
            foreach (var direction in new[] { Vector3.right, Vector3.left, Vector3.forward, Vector3.back })
            {
                Vector3 at = new Vector3(s_Ashore.x, g.Constant.WaterLevel - 1.5f, s_Ashore.z) + direction * d;
                SwimInfo.UpdateInfo(g.World.Engine, at, out SwimInfo water);
                if (sea == null && water.ShouldSwim(at)) sea = at;
            }
        Assert.NotNull(sea);
        g.Player.RelocateAndOrientate(sea.Value, g.Player.EulerAngles, true);
        Until(() => g.Player.Motion.Type == MotionType.SWIM, 10);
        Assert.Equal(MotionType.SWIM, g.Player.Motion.Type);
    }

    [Fact]
    public void ThePlayerSwimsInTheSea() { Check("swim"); }

    // The player, turned north-east by the camera (the mouse's turn of its pivot; its yaw the input carries), holds W for 10 s (frames of 0.05 s): it
    // walks over 12 m up to a steep bank and stops there, never in free fall (neither through the bank nor off a ledge),
    // its feet within 0.15 m of the ground under it at every 2 s.
    static void Walk()
    {
        Vector3 start = g.Player.Position;
        CCamera camera = g.CameraMgr.activeCamera;
        camera.Rotate(new Vector3(Mathf.DeltaAngle(camera.transform.eulerAngles.y, 26f), 0f, 0f), true, true);
        float pitch = Game.Tests.Gui.GuiPanelTests.Look(20f);
        Input.SetKey(KeyCode.W, true);
        try
        {
            for (int i = 1; i <= 200; i++)
            {
                EngineLoop.Step(0.05f);
                Assert.NotEqual(MotionType.FREE_FALL, g.Player.Motion.Type);
                Vector3 at = g.Player.Position;
                RaycastHit hit;
                if (i % 40 == 0)
                    Assert.True(Physics.Raycast(at + Vector3.up * 3f, Vector3.down, out hit, 50f, g.Constant.LayerTerrainMask) && Mathf.Abs(at.y - hit.point.y) < 0.15f, at + " " + hit.point);
            }
        }
        finally
        {
            Input.SetKey(KeyCode.W, false);
            Game.Tests.Gui.GuiPanelTests.Look(pitch);
        }
        Assert.True(new Vector2(g.Player.Position.x - start.x, g.Player.Position.z - start.z).magnitude > 12f, start + " -> " + g.Player.Position);
    }

    [Fact]
    public void ThePlayerHoldingForwardWalksOnTheGround() { Check("walk"); }

    // A move of over 100 units (here up into the sky) waits for the host's own client to load the world around the new
    // place and to say so (ClientLoadDoneAck); then it is done.
    static void LongMove()
    {
        bool moved = false;
        g.Player.DoMaybeLongMove(s_Ashore + new Vector3(0, 101, 0), () => moved = true);
        Assert.False(moved);
        Until(() => moved, 60);
        Assert.True(moved);
    }

    [Fact]
    public void ALongMoveIsDoneOnceTheClientHasLoadedAroundThePlayer() { Check("longmove"); }
}
