using System.Collections.Generic;
using System.Diagnostics;
using TerrainEngine;
using UnityEngine;
using Xunit;
using ylands;

// Terrain edits as the play scene joins them (WorldEngineStarter): the modification interface on the
// engine's root flushes queued edits, the terrain processor and the fluid processor build each block,
// and the fluid processor simulates water that an edit puts down.
[Collection("Engine")]
public class TerrainEditTests
{
    internal const byte Ground = 1;
    const byte Water = FluidGenerator.kWaterByte;
    internal const int GroundTop = 9;

    static readonly VectorI3[] Blocks = { new VectorI3(0, 0, 0), new VectorI3(1, 0, 0), new VectorI3(0, 0, 1), new VectorI3(1, 0, 1) };

    // Ground up to y 9 in four blocks, with the processors joined as WorldEngineStarter joins them.
    internal static WorldEngine World()
    {
        var palette = new VoxelPalette
        {
            VTypeToVoxelType = new[] { VoxelTypes.TRANSLUCENT, VoxelTypes.OPAQUE, VoxelTypes.FLUID },
            VTypeToSubmeshClass = new[] { 0, 1, 0 },
            SubmeshClassToMaterial = new Material[2],
            PostProcessor = new TerrainTests.NoPostProcessing(),
        };
        var engine = WorldEngine.Create(new GameObject("Terrain"), TerrainInformation.Instance, palette);
        engine.LoadingStrategy = new TerrainTests.FixedBlocks(Blocks, BlockLoadLevel.Build);
        g.GameState = new GameState();
        g.World.Engine = engine;
        WorldUpdateDispatcher.CurrentDispatcher = EmptyWorldUpdateDispatcher.Instance; // single player, as StartUp sets it
        YlandsWorldEngineExt.SetWorldVisibility(engine, new WorldVisibility(engine, g.World, true));
        YlandsWorldEngineExt.SetWorldModel(engine, g.World);
        // Each block carries its world block data, as the entity processor attaches it.
        engine.UserLogic.OnBlockLoadBegun += data => data.SetWorldBlockData(g.World.GetBlockData(data.Coordinates, true));

        var terrainProcessor = new TerrainProcessor(engine, new GameObjectPoolInfo("Chunk", new GameObject("Chunk", typeof(MeshCollider))), false);
        YlandsWorldEngineExt.SetTerrainProcessor(engine, terrainProcessor);
        var modInterface = engine.RootGameObject.AddComponent<ITerrainModificationInterface>();
        modInterface.Initialize(engine, terrainProcessor);
        YlandsWorldEngineExt.SetModificationInterface(engine, modInterface);
        // The play scene's water tile is the fluid meshes' template.
        var fluidProcessor = new FluidProcessor(engine, palette.VTypeToVoxelType, new GameObject("Tile", typeof(MeshFilter), typeof(MeshRenderer)));
        YlandsWorldEngineExt.SetFluidProcessor(engine, fluidProcessor);
        engine.SetUserData(typeof(CCollisionStructure), new CCollisionStructure(g.World, fluidProcessor));

        engine.UserLogic.Generate_BackgroundJob = new WorldEngineUserLogic.GenerateDelegate[]
        {
            (WorldBlockGenerationContext context, TaskThread thread, ref int cancel) =>
            {
                var voxels = context.Block;
                for (int x = 0; x < voxels.VoxelCountX; x++)
                    for (int z = 0; z < voxels.VoxelCountZ; z++)
                        for (int y = 0; y <= GroundTop; y++)
                            voxels.SetByteAndFloat(x, y, z, Ground, 1f);
            },
            fluidProcessor.CreateGenerator().InitializeFluidData,
        };
        engine.UserLogic.Build_BackgroundJob = new WorldEngineUserLogic.BuildDelegate[] { terrainProcessor.BuildBlock, fluidProcessor.Build };
        engine.UserLogic.Build_BeginIntegrateBackgroundJob += terrainProcessor.BeginIntegrateBuild;
        engine.UserLogic.Build_IntegrateBackgroundJob = new WorldEngineUserLogic.IntegrateBuildDelegate[] { terrainProcessor.IntegrateBuild };
        engine.UserLogic.Build_CleanupAfterCancel += terrainProcessor.CleanupCanceledBuild;

        BudgetedFrameUpdate.Startup();
        TaskExecutor.Start();
        WorldEngine.Run(engine);
        Frames(() => System.Array.TrueForAll(Blocks, engine.IsBlockBuilt));
        return engine;
    }

    // Runs frames (the modification interface's flush among them) until done or 20 s.
    internal static void Frames(System.Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.ElapsedMilliseconds < 20000)
        {
            EngineLoop.Step(0.1f);
            BudgetedFrameUpdate.ProcessUpdates();
            System.Threading.Thread.Sleep(1);
        }
    }

    internal static void CleanUp(WorldEngine engine)
    {
        BudgetedFrameUpdate.Teardown();
        if (engine != null) Object.DestroyImmediate(engine.RootGameObject);
        g.GameState = null;
        WorldUpdateDispatcher.CurrentDispatcher = null;
    }

    // The tail of the dig action (YDigAction.DoDig): a volume removal batch through the modification interface.
    [Fact]
    public void DigRemovesGroundWhenTheModificationsAreFlushed()
    {
        WorldEngine engine = null;
        try
        {
            engine = World();
            TerrainBlock block = engine.GetBlockFromCoordinates(new VectorI3(0, 0, 0));
            Assert.True(block.GetFloat(40, GroundTop, 40) > 0.99f);

            using (var vms = DirectTerrainModificationSource.New_RemoveVolume(block, null))
                for (int x = 39; x <= 41; x++)
                    for (int y = GroundTop - 1; y <= GroundTop + 1; y++)
                        for (int z = 39; z <= 41; z++)
                            vms.Add(x, y, z, 1f);
            Frames(() => block.GetFloat(40, GroundTop, 40) < 0.5f);

            Assert.True(block.GetFloat(40, GroundTop, 40) < 0.5f);
            Assert.True(block.GetFloat(50, GroundTop, 50) > 0.99f);
        }
        finally
        {
            CleanUp(engine);
        }
    }

    // A dig of more than 32 voxels grows its batch, whose arrays go back to the shared pool that the next batches (the next
    // world's among them) take theirs from, and the dig itself goes back to its own pool: neither keeps the dug block, which
    // would keep its whole world alive in a process that plays one session after another.
    [Fact]
    public void AGrownDigLeavesNoBlockToTheNextBatch()
    {
        WorldEngine engine = null;
        try
        {
            engine = World();
            TerrainBlock block = engine.GetBlockFromCoordinates(new VectorI3(0, 0, 0));

            using (var vms = DirectTerrainModificationSource.New_RemoveVolume(block, null))
                for (int i = 0; i < 64; i++) // a 4 x 4 x 4 cube from the top down
                    vms.Add(38 + i % 4, GroundTop - i / 16, 38 + i / 4 % 4, 1f);
            Frames(() => block.GetFloat(40, GroundTop, 40) < 0.5f);

            Assert.DoesNotContain(block, new TerrainModification()._block);
            DirectTerrainModificationSource pooled = DirectTerrainModificationSource.New(); // the dig's, back from the pool
            Assert.DoesNotContain(block, pooled._block);
            Assert.Null(typeof(DirectTerrainModificationSource).GetField("_block", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pooled));
            pooled.Submit();
        }
        finally
        {
            CleanUp(engine);
        }
    }

    // Water that an edit puts down is taken up by the fluid processor and flows out over the ground.
    [Fact]
    public void WaterPutDownFlowsOverTheGround()
    {
        WorldEngine engine = null;
        try
        {
            engine = World();
            TerrainBlock block = engine.GetBlockFromCoordinates(new VectorI3(0, 0, 0));

            using (var water = DirectTerrainModificationSource.New(block, VoxelModificationType.SET_TYPE_ADD_VOLUME))
                for (int y = GroundTop + 1; y <= GroundTop + 4; y++)
                    water.Add(60, y, 60, Water, 2f);
            Frames(() => block.GetByte(62, GroundTop + 1, 60) == Water);

            // The column sinks and spreads sideways over the ground.
            Assert.Equal(Water, block.GetByte(61, GroundTop + 1, 60));
            Assert.Equal(Water, block.GetByte(62, GroundTop + 1, 60));
            Assert.True(block.GetFloat(60, GroundTop + 4, 60) < 1f);
        }
        finally
        {
            CleanUp(engine);
        }
    }

    // Water in a one-voxel shaft in the ground: the full top cell tops up the part-filled cell below it,
    // with ground on every side, so nothing spreads sideways.
    [Fact]
    public void WaterFallingIntoAPartFilledCellIsKept()
    {
        WorldEngine engine = null;
        try
        {
            engine = World();
            TerrainBlock block = engine.GetBlockFromCoordinates(new VectorI3(0, 0, 0));

            using (var water = DirectTerrainModificationSource.New(block, VoxelModificationType.SET_TYPE_SET_VOLUME))
            {
                water.Add(60, GroundTop - 1, 60, Water, 1.6f);
                water.Add(60, GroundTop, 60, Water, 2f);
            }
            Frames(() => block.GetFloat(60, GroundTop - 1, 60) > 1.99f);

            Assert.True(block.GetFloat(60, GroundTop - 1, 60) > 1.99f);
            Assert.True(block.GetFloat(60, GroundTop, 60) < 1.9f);
        }
        finally
        {
            CleanUp(engine);
        }
    }

    // A wall of building pieces along the last column (x 15) of one chunk; water put down two voxels into the next chunk
    // spreads out both ways but stops at the wall.
    [Fact]
    public void WaterStopsAtAPieceInTheNeighbouringChunk()
    {
        WorldEngine engine = null;
        try
        {
            engine = World();
            TerrainBlock block = engine.GetBlockFromCoordinates(new VectorI3(0, 0, 0));
            for (int z = 0; z < 128; z++)
                CCollisionStructure.Instance.Set(block.Coordinates, new VectorI3(15, GroundTop + 1, z) * 2, true);

            using (var water = DirectTerrainModificationSource.New(block, VoxelModificationType.SET_TYPE_ADD_VOLUME))
                for (int y = GroundTop + 1; y <= GroundTop + 4; y++)
                    water.Add(17, y, 60, Water, 2f);
            Frames(() => block.GetByte(19, GroundTop + 1, 60) == Water);

            Assert.Equal(Water, block.GetByte(16, GroundTop + 1, 60));
            Assert.Equal(Water, block.GetByte(19, GroundTop + 1, 60));
            Assert.NotEqual(Water, block.GetByte(15, GroundTop + 1, 60));
        }
        finally
        {
            CleanUp(engine);
        }
    }
}
