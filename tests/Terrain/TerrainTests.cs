/*
 * Builds one eight-block world once and shares it across the tests, which check neighbour links
 * and reads across block edges, a downward voxel raycast, flying and fluid path finding, and
 * marching-cubes meshing of the ground. LoadedWorld creates the engine under a lock, registers a
 * generator that lays down ground, a stone pillar and a water channel, then starts the frame
 * budget and the task threads and pumps frame updates until every block exists. Later calls return
 * the cached engine, which these tests never tear down. FixedBlocks and NoPostProcessing are also
 * used by the edit and water-mesh tests to build their own worlds.
 */
using System.Collections.Generic;
using System.Diagnostics;
using TerrainEngine;
using UnityEngine;
using Xunit;

// The world engine as WorldEngineStarter runs it: a loading strategy picks blocks, loaders run the
// registered generator on TaskExecutor's threads, BudgetedFrameUpdate integrates them frame by
// frame and links each block to its neighbours. One world engine runs at a time: the frame budget
// and the task threads are shared.
[Collection("Engine")]
public class TerrainTests
{
    /// <summary>
    /// Each byte indexes the palette arrays in LoadedWorld: 0 is translucent (empty), Ground and
    /// Stone are opaque, Water is fluid.
    /// </summary>
    const byte Ground = 1;
    const byte Stone = 2;
    const int GroundTop = 9;
    const byte Water = 3;

    /// <summary>
    /// A loading strategy that asks for the same fixed set of blocks at one level and for nothing
    /// else.
    /// </summary>
    internal sealed class FixedBlocks : IWorldLoadingStrategy
    {
        readonly VectorI3[] _blocks;
        readonly BlockLoadLevel _level;
        public FixedBlocks(VectorI3[] blocks, BlockLoadLevel level = BlockLoadLevel.Load) { _blocks = blocks; _level = level; }

        /// <summary>
        /// Each call requests every listed block at the same level and leaves outPreserve
        /// untouched.
        /// </summary>
        public bool SelectBlocksToLoad(LongMap<BlockLoadLevel> outLoad, LongSet outPreserve)
        {
            foreach (var block in _blocks)
                outLoad.Set(BlockCoordinatePacker.Pack(block), _level);
            return true;
        }

        /// <summary>
        /// Each block's priority is its x coordinate.
        /// </summary>
        public void AssignBlockPriorities(List<VectorI3> blocks, List<float> outPriorities)
        {
            foreach (var block in blocks)
                outPriorities.Add(block.x);
        }

        /// <summary>
        /// Ignores those priorities and always returns index 0, the first block in the list.
        /// </summary>
        public int SelectHighestPriorityBlock(List<VectorI3> blocks) { return 0; }
    }

    /// <summary>
    /// A mesh post-processor that leaves each chunk mesh exactly as it was built.
    /// </summary>
    internal sealed class NoPostProcessing : TerrainChunkMeshPostProcessor
    {
        public void PostProcessMesh(TaskThread thread, TerrainChunk chunk, TempMeshData data) { }
    }

    /// <summary>
    /// Guards the one-time creation, so only one engine is ever made for these tests.
    /// </summary>
    static readonly object s_worldLock = new object();
    static WorldEngine s_engine;

    // Blocks x 0..1, y 0..1, z 0..1; below y 10 of the lower blocks lies ground (stone in the x 1
    // blocks), with a stone pillar at voxel (20, 10..29, 20) of block 0 and, on the ground of block
    // (0, 0, 1), an L-shaped channel of water at y 10: x 10..30 at z 20, then z 20..40 at x 30.
    static WorldEngine LoadedWorld()
    {
        lock (s_worldLock)
        {
            // A later call returns the cached engine even if the first call's 20 s wait ran out.
            if (s_engine != null)
                return s_engine;
            var palette = new VoxelPalette
            {
                VTypeToVoxelType = new[] { VoxelTypes.TRANSLUCENT, VoxelTypes.OPAQUE, VoxelTypes.OPAQUE, VoxelTypes.FLUID },
                VTypeToSubmeshClass = new[] { 0, 1, 1, 0 },
                SubmeshClassToMaterial = new Material[2],
                PostProcessor = new NoPostProcessing(),
            };
            // Two blocks along each axis gives eight blocks.
            var blocks = new List<VectorI3>();
            for (int x = 0; x < 2; x++)
                for (int y = 0; y < 2; y++)
                    for (int z = 0; z < 2; z++)
                        blocks.Add(new VectorI3(x, y, z));
            var engine = WorldEngine.Create(new GameObject("Terrain"), TerrainInformation.Instance, palette);
            engine.LoadingStrategy = new FixedBlocks(blocks.ToArray());
            engine.UserLogic.Generate_BackgroundJob = new WorldEngineUserLogic.GenerateDelegate[]
            {
                (WorldBlockGenerationContext context, TaskThread thread, ref int cancel) =>
                {
                    var voxels = context.Block;
                    // Only the y 0 layer gets content; the blocks above stay all byte 0, which is
                    // empty.
                    if (voxels.Coordinates.y != 0)
                        return;
                    byte type = voxels.Coordinates.x == 0 ? Ground : Stone;
                    for (int x = 0; x < voxels.VoxelCountX; x++)
                        for (int z = 0; z < voxels.VoxelCountZ; z++)
                            for (int y = 0; y <= GroundTop; y++)
                                voxels.SetByteAndFloat(x, y, z, type, 1f);
                    // The pillar stands on the ground top, filling y 10 to 29 of column (20, 20).
                    if (voxels.Coordinates.x == 0 && voxels.Coordinates.z == 0)
                        for (int y = GroundTop + 1; y < 30; y++)
                            voxels.SetByteAndFloat(20, y, 20, Stone, 1f);
                    // Each i from 10 to 30 writes one cell of each arm: (i, 10, 20) and (30, 10, i
                    // + 10). The corner (30, 10, 20) is written by both arms, at i 30 and at i 10.
                    if (voxels.Coordinates.x == 0 && voxels.Coordinates.z == 1)
                        for (int i = 10; i <= 30; i++)
                        {
                            voxels.SetByteAndFloat(i, GroundTop + 1, 20, Water, 1f);
                            voxels.SetByteAndFloat(30, GroundTop + 1, i + 10, Water, 1f);
                        }
                },
            };

            BudgetedFrameUpdate.Startup();
            TaskExecutor.Start();
            WorldEngine.Run(engine);
            var clock = Stopwatch.StartNew();
            // Waits only until every block exists; this engine registers no build jobs, and its
            // strategy loads blocks at the Load level.
            while (clock.ElapsedMilliseconds < 20000 && !blocks.TrueForAll(b => engine.GetBlockFromCoordinates(b) != null))
            {
                BudgetedFrameUpdate.ProcessUpdates();
                System.Threading.Thread.Sleep(1);
            }
            // The engine is cached only after the wait, so no caller gets it half loaded.
            return s_engine = engine;
        }
    }

    [Fact]
    public void BlocksStreamInAndReadAcrossTheirEdges()
    {
        var engine = LoadedWorld();
        var block = engine.GetBlockFromCoordinates(new VectorI3(0, 0, 0));
        var right = engine.GetBlockFromCoordinates(new VectorI3(1, 0, 0));
        Assert.NotNull(block);
        Assert.NotNull(right);

        // The engine links each block to its neighbours as it integrates them; these assertions
        // check that link in both directions.
        Assert.Same(right, block.RightBlock);
        Assert.Same(block, right.LeftBlock);
        Assert.Equal(Ground, block.GetByte(5, GroundTop, 5));
        Assert.Equal(0, block.GetByte(5, GroundTop + 1, 5));
        // Past the block's right edge the voxels come from the block beside it.
        Assert.Equal(Stone, block.GetByte(TerrainInformation.kVoxelsPerBlock + 3, 4, 5));
        // The float at that position must also come through the neighbour, not only the type byte.
        Assert.Equal(right.GetFloat(3, 4, 5), block.GetFloat(TerrainInformation.kVoxelsPerBlock + 3, 4, 5));
        Assert.Same(block, engine.GetBlockFromWorldPosition(new Vector3(10f, 5f, 10f)));
    }

    [Fact]
    public void VoxelRayStopsOnTheGroundsTopVoxel()
    {
        var engine = LoadedWorld();
        var hit = new VoxelRaycastHit();
        // The ray starts above the stone of block (1, 0, 0), as the hit's block coordinates below
        // confirm.
        var from = new Vector3(100f, 40f, 30f);

        Assert.True(TerrainRaycaster.Raycast(engine, new Ray(from, Vector3.down), 100f, ref hit, 0.5f, false));

        Assert.Equal(new VectorI3(1, 0, 0), hit.Block.Coordinates);
        Assert.Equal(GroundTop, hit.y);
        Assert.Equal(VoxelTypes.OPAQUE, hit.VoxelType);
        // Going up, the ray meets only the empty upper blocks, so there is nothing to hit.
        Assert.False(TerrainRaycaster.Raycast(engine, new Ray(from, Vector3.up), 50f, ref hit, 0.5f, false));
    }

    // Runs the search to its end (or 10 s) and returns the path it found.
    static List<VectorI3> FoundPath(PathFinder finder)
    {
        Assert.NotNull(finder);
        var clock = Stopwatch.StartNew();
        // Each Find call is given a budget of 10; the loop stops once the state leaves Searching
        // or 10 s pass.
        while (finder.Find(10) == PathFinderState.Searching && clock.ElapsedMilliseconds < 10000) { }
        var path = new List<VectorI3>();
        finder.GetPath(path);
        // The path is copied out before the finder goes back to its pool.
        PathFinder.Release(finder);
        Assert.Equal(PathFinderState.Succeeded, finder.State);
        return path;
    }

    [Fact]
    public void FlyingPathGoesAroundThePillar()
    {
        var engine = LoadedWorld();
        var block = engine.GetBlockFromCoordinates(new VectorI3(0, 0, 0));
        // Both ends sit at y 15 on either side of the pillar at x 20, which spans y 10 to 29, so a
        // straight line would pass through stone.
        var finder = PathFinder.Acquire(block, new VectorI3(15, 15, 20), new VectorI3(25, 15, 20), PathTemplateFlying.Instance, 1, 5000);
        var path = FoundPath(finder);
        Assert.Contains(new VectorI3(25, 15, 20), path);
        Assert.DoesNotContain(new VectorI3(20, 15, 20), path);
    }

    // A swimmer's path (PathFinderUtility's fluid type, as animals ask for it) keeps to the water.
    [Fact]
    public void FluidPathFollowsTheWaterChannel()
    {
        var engine = LoadedWorld();
        var block = engine.GetBlockFromCoordinates(new VectorI3(0, 0, 1));
        // Start and goal are the two far ends of the L-shaped channel, given in world voxels; the
        // path's cells are then checked in the block's own voxel coordinates.
        var finder = PathFinderUtility.AcquireType(block, block.WorldVoxel + new VectorI3(10, GroundTop + 1, 20),
            block.WorldVoxel + new VectorI3(30, GroundTop + 1, 40), PathTypes.FLUID_PATH, 1);
        var path = FoundPath(finder);
        Assert.Equal(new VectorI3(30, GroundTop + 1, 40), path[path.Count - 1]);
        Assert.All(path, p => Assert.True(block.HasFluid(p.x, p.y, p.z, 0.5f), "dry voxel " + p));
    }

    [Fact]
    public void MarchingCubesMeshesTheGroundSurface()
    {
        var engine = LoadedWorld();
        var block = engine.GetBlockFromCoordinates(new VectorI3(0, 0, 0));
        Assert.True(TerrainMarchingCubes.IsReadyToBuildTerrain(block));
        var mesh = new MeshData();

        // The test expects chunk (2, 0, 2) to hold only flat ground, with no pillar and no water,
        // so every triangle belongs to the flat top surface.
        TerrainMarchingCubes.GenerateTerrainMesh(new TaskThread(), block, new TerrainChunk(block, TerrainInformation.ChunkIdFromChunkCoord(2, 0, 2)), engine.Palette, new TempMeshData(), mesh);

        Assert.True(mesh.IsValid());
        Assert.Equal(mesh.Vertices.Count, mesh.Normals.Count);
        // The surface lies between the last full voxel row and the empty one above it, and every
        // triangle faces up out of the ground.
        foreach (var vertex in mesh.Vertices)
            Assert.InRange(vertex.y, GroundTop * TerrainInformation.kVoxelSize, (GroundTop + 1) * TerrainInformation.kVoxelSize);
        // A flat surface gives normals pointing straight up; a small tolerance of 0.01 absorbs
        // floating-point error.
        foreach (var normal in mesh.Normals)
            Assert.True(normal.y > 0.99f, "normal " + normal);
    }
}
