using System;
using System.Reflection;
using TerrainEngine;
using Xunit;
using ylands;

// The fluid processor's mesh job for a block in view, as the world streams around a player who goes away and comes back
// (the hosted session's terrain job): the blocks left behind are asked to unload, one a frame; a built block still held
// stays while the block above it goes; back, the player wants it again, it comes into view, and its water is meshed
// once the block above is loaded again.
[Collection("Engine")]
public class WaterMeshTests
{
    [Fact]
    public void WaterOfABlockKeptWhileTheBlockAboveWentIsMeshedOnceThatBlockIsBack()
    {
        WorldEngine engine = null;
        TerrainBlock block = null;
        object holder = new object();
        try
        {
            engine = TerrainEditTests.World();
            block = engine.GetBlockFromCoordinates(new VectorI3(0, 0, 0));
            var above = new VectorI3(0, 1, 0);
            using (var water = DirectTerrainModificationSource.New(block, VoxelModificationType.SET_TYPE_ADD_VOLUME))
                water.Add(60, TerrainEditTests.GroundTop + 1, 60, FluidGenerator.kWaterByte, 1f);
            TerrainEditTests.Frames(() => block.GetByte(60, TerrainEditTests.GroundTop + 1, 60) == FluidGenerator.kWaterByte);

            // The player goes away: the block is held (as its neighbours' jobs hold it), the block above goes.
            block.Retain(holder);
            IWorldLoadingStrategy around = engine.LoadingStrategy;
            engine.LoadingStrategy = new TerrainTests.FixedBlocks(new VectorI3[0]);
            TerrainEditTests.Frames(() => engine.GetBlockFromCoordinates(above) == null);
            Assert.Null(engine.GetBlockFromCoordinates(above));

            // The player comes back: the block comes into view as the world visibility tells it.
            engine.LoadingStrategy = around;
            var visible = (Action<TerrainBlock>)typeof(WorldVisibility).GetField("OnBlockBecameVisible", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(engine.GetWorldVisibility());
            visible(block);
            TerrainEditTests.Frames(() => FluidProcessor.AreWaterMeshesReady(block));

            Assert.True(FluidProcessor.AreWaterMeshesReady(block));
            Assert.True(engine.IsBlockBuilt(new VectorI3(0, 0, 0)));
        }
        finally
        {
            if (block != null) block.Release(holder);
            TerrainEditTests.CleanUp(engine);
        }
    }
}
