/*
 * Fills ocean water into a world block's chunks and then builds, from the resulting voxels, the
 * per-chunk fluid data that the fluid processor keeps. GenerateOceanVoxels must run first. It
 * skips blocks with no generated terrain or no sea in the biome. Otherwise it floods the
 * low-volume voxels of every layer at or below altitude zero and records, in the generation
 * context's user data, which chunk indices need fluid data. InitializeFluidData must then run on
 * the same context, since it reads only that recorded list and does nothing when the list is
 * missing or empty. Both passes borrow scratch arrays from the block's allocators, hand over any
 * array that received content, and free the last unused one.
 */
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

public class FluidGenerator
{
    private TerrainEngine.VTypeBitSet _fluidVTypes;
    private FluidProcessor _parentProcessor;
    /// <summary>
    /// Identity key of the chunk index list that the two passes share through the context's user
    /// data.
    /// </summary>
    private static readonly object kKeyChunkList = new object();


    public const float MapWaterScale = 0.005f;
    /// <summary>
    /// Voxel type written for generated ocean water.
    /// </summary>
    public const byte kWaterByte = 2;
    public const byte kFullFluidVolume = 255;
    /// <summary>
    /// On the 0..255 fluid volume scale, the layer exactly at ocean level gets about half of a full
    /// voxel.
    /// </summary>
    public const byte kTopLayerFluidVolume = 127;
    /// <summary>
    /// Existing voxels with a volume below this count as empty enough to be flooded; denser voxels
    /// keep their data.
    /// </summary>
    public const byte kVolumeThreshold = 76;

    public static Color MapWaterA = new Color(0.20703125f, 0.4453125f, 0.48828125f);
    public static Color MapWaterB = new Color(0.1015625f, 0.390625f, 0.4296875f);
    public static Color DeepWater = new Color(0f, 0.07421875f, 0.4140625f);
    /// <summary>
    /// The same two fluid volumes converted to the voxel volume scale, which is what the ocean pass
    /// writes into ByteData.
    /// </summary>
    public static readonly byte kFullVoxelVolume = FluidVoxelData.FluidToVoxelVolume(kFullFluidVolume);
    public static readonly byte kTopLayerVoxelVolume = FluidVoxelData.FluidToVoxelVolume(kTopLayerFluidVolume);

    public FluidGenerator(FluidProcessor processor)
    {
        _parentProcessor = processor;
        _fluidVTypes = processor.FluidVTypes;
    }


    public void GenerateOceanVoxels(TerrainEngine.WorldBlockGenerationContext context, TaskThread Thread, ref int cancel)
    {
        GenerateFluidVoxels(context.Block, context);
    }

    public void InitializeFluidData(TerrainEngine.WorldBlockGenerationContext context, TaskThread Thread, ref int cancel)
    {
        GenerateFluidData(context.Block, context);
    }

    private void GenerateFluidVoxels(TerrainEngine.TerrainDatas Block, TerrainEngine.WorldBlockGenerationContext Data)
    {
        // The list is cleared before the early returns below, so a list left on this context by an
        // earlier run never reaches InitializeFluidData.
        List<int> chunksGenerated = Data.GetUserData<List<int>>(kKeyChunkList);
        if (chunksGenerated != null)
        {
            chunksGenerated.Clear();
        }

        ylands.WorldBlockData worldBlockData = ylands.TerrainBlockExt.GetWorldBlockData(Block);
        ylands.WorldData worldData = worldBlockData.World;
        ylands.YlandSettings settings = worldData.Settings;
        if (settings.NoGeneratedTerrain)
        {
            return;
        }

        // On these early returns InitializeFluidData finds either no list or an empty one and
        // creates no fluid data.
        if (!worldData.DB.GetBiomeArea(settings.mBiomeAreaID).GenerateSea)
        {
            return;
        }

        if (chunksGenerated == null)
        {
            chunksGenerated = Data.SetUserData<List<int>>(kKeyChunkList, new List<int>(64));
        }

        TerrainInformation info = Block.Information;
        // With the ocean level at zero, chunkAltitude below is the world voxel height of the
        // chunk's bottom layer.
        int oceanLevel = 0;
        int voxelsPerChunkY = Block.Information.VoxelPerChunkY;

        IntMap<ylands.WorldChunkTerrainData> chunksData = worldBlockData._voxelData;
        VectorI3 chunksPerBlock = Block.Information.ChunksPerBlock;

        // Scratch array that receives water only for chunks that have no voxel data yet; it is
        // replaced whenever the block takes ownership of it.
        ByteData[] allocatedVoxelArray = Block.GetAllocator().Allocate();

        VectorI3 posChunk = new VectorI3();
        lock (chunksData)
        {
            for (posChunk.y = 0; posChunk.y < chunksPerBlock.y; ++posChunk.y)
            {
                // Example: a block at world y -24 with 12 voxels per chunk gives -24, -12, 0 and
                // 12 for chunk rows 0..3. Rows with a value up to 0 are flooded, and the row at 0
                // gets only its bottom layer.
                int chunkAltitude = Block.WorldVoxel.y + posChunk.y * voxelsPerChunkY - oceanLevel;

                for (posChunk.x = 0; posChunk.x < chunksPerBlock.x; ++posChunk.x)
                {
                    for (posChunk.z = 0; posChunk.z < chunksPerBlock.z; ++posChunk.z)
                    {
                        int chunkIndex = TerrainDatas.GetChunkDataIndex(posChunk, chunksPerBlock);

                        ylands.WorldChunkTerrainData chunkTerrainData;
                        chunksData.TryGetValue(chunkIndex, out chunkTerrainData);

                        // Chunks with compressed data are recorded for fluid initialisation but
                        // are never flooded.
                        if (chunkTerrainData.HasCompressedData)
                        {
                            chunksGenerated.Add(chunkIndex);
                            continue;
                        }

                        if (chunkAltitude <= 0)
                        {
                            int fluidVoxelsInChunk = 0;
                            // A chunk without voxel data is flooded into the scratch array
                            // instead; the count shows whether anything was written.
                            Generate_OceanVoxelsInChunk(Block.GetChunkData(chunkIndex) ?? allocatedVoxelArray, info, chunkAltitude, ref fluidVoxelsInChunk);
                            if (fluidVoxelsInChunk > 0)
                            {
                                // When the block has no data for this chunk, the filled scratch
                                // array becomes its data and a fresh scratch array is taken, so
                                // the next chunk cannot overwrite it.
                                if (!Block.HasData(chunkIndex))
                                {
                                    Block.SetData(chunkIndex, allocatedVoxelArray);
                                    allocatedVoxelArray = Block.GetAllocator().Allocate(); //We're taking over the array. Step diligently.
                                }
                                chunksGenerated.Add(chunkIndex);
                                continue;
                            }
                        }

                        // Chunks that were not flooded, because they lie above sea or have no
                        // voxel under the threshold, are still recorded when they carry a delta.
                        if (chunkTerrainData.HasDelta)
                            chunksGenerated.Add(chunkIndex);
                    }
                }
            }
        }
        // The remaining scratch array is never owned by the block at this point, so it goes back
        // to the allocator.
        Block.GetAllocator().Free(allocatedVoxelArray);
    }

    private void GenerateFluidData(TerrainEngine.TerrainDatas block, TerrainEngine.WorldBlockGenerationContext data)
    {
        // Reads the list written by GenerateOceanVoxels; without it, or with no entries, no fluid
        // data is created for the block.
        List<int> chunksGenerated = data.GetUserData<List<int>>(kKeyChunkList);
        if (chunksGenerated == null || chunksGenerated.Count == 0)
        {
            return;
        }

        FluidBlockData fluidData = _parentProcessor.GetOrCreateFluidData(block);
        // Scratch fluid array reused across chunks until one of them yields fluid voxels.
        FluidVoxelData[] fluidVoxelArray = fluidData.GetAllocator().Allocate();
        for (int i = 0; i < chunksGenerated.Count; ++i)
        {
            int chunkIndex = chunksGenerated[i];
            // A recorded chunk can still have no voxel data; such chunks are skipped.
            if (!block.HasData(chunkIndex))
                continue;

            int nFluidVoxels = 0;
            Generate_InitializeFluidsFromVoxelData(block.GetChunkData(chunkIndex), fluidVoxelArray, _fluidVTypes, ref nFluidVoxels);
            if (nFluidVoxels > 0)
            {
                // Ownership passes to fluidData, so a new scratch array is taken. An array with
                // zero fluid voxels received no writes and is simply reused for the next chunk.
                fluidData.SetData(chunkIndex, fluidVoxelArray);
                fluidVoxelArray = fluidData.GetAllocator().Allocate(); //Step diligently again!
            }
        }
        fluidData.GetAllocator().Free(fluidVoxelArray);
    }

    private static void Generate_OceanVoxelsInChunk(ByteData[] chunkData, TerrainInformation info, int oceanLevelRelativeY, ref int nFluidVoxels)
    {
        int nFluidVoxels_intern = 0;

        VectorI3 voxelsPerChunk = info.VoxelsPerChunk;

        // oceanLevelRelativeY starts at the chunk's bottom altitude and rises by one per layer.
        // Example: starting at -2, layers 0 and 1 get full volume, layer 2 (value 0) gets the
        // top-layer volume, and layer 3 ends the loop.
        for (int voxelY = 0; voxelY < voxelsPerChunk.y; ++voxelY)
        {
            if (oceanLevelRelativeY > 0)
                break;

            byte volume = kFullVoxelVolume;
            if (oceanLevelRelativeY == 0)
            {
                //Ocean level is too high for a full voxel, so we change to top layer only.
                volume = kTopLayerVoxelVolume;
            }

            for (int voxelX = 0; voxelX < voxelsPerChunk.x; ++voxelX)
            {
                // Starts at z = 0 of this row and is advanced by one per z step, which relies on z
                // being the innermost, contiguous coordinate of the address.
                int voxelDataIndex = TerrainDatas.CoordToAddress(voxelX, voxelY, 0, voxelsPerChunk.x, voxelsPerChunk.y, voxelsPerChunk.z);
                for (int voxelZ = 0; voxelZ < voxelsPerChunk.z; ++voxelZ)
                {
                    ByteData voxelData = chunkData[voxelDataIndex];
                    // Only voxels under the volume threshold are overwritten with water and
                    // counted; heavier terrain voxels are left as they are.
                    if (voxelData.Volume < kVolumeThreshold)
                    {
                        ++nFluidVoxels_intern;
                        chunkData[voxelDataIndex] = new ByteData(kWaterByte, volume);
                    }
                    ++voxelDataIndex;
                }
            }

            ++oceanLevelRelativeY;
        }

        nFluidVoxels += nFluidVoxels_intern;
    }

    /// <summary>
    /// Sparse variant of Generate_InitializeFluidsFromVoxelData: it walks the delta's entries,
    /// whose keys are voxel-in-chunk indices, and fills only those voxels.
    /// </summary>
    private static void Generate_InitializeFluidsFromDelta(IntMap<ByteData> delta, FluidVoxelData[] chunkFluidData, VTypeBitSet fluidVTypes, ref int nFluidVoxels)
    {
        int nFluidVoxels_intern = 0;

        IntMap<ByteData>.Entry[] deltaEntries = delta.Entries;
        // Iteration follows the map's own First/Next chain and stops at the first index that is
        // zero or below.
        for (int deltaEntryIndex = delta.First(); deltaEntryIndex > 0; deltaEntryIndex = delta.Next(deltaEntryIndex))
        {
            // A voxel counts as fluid when the bit for its type is set in the fluid type bitset.
            if (((1L << deltaEntries[deltaEntryIndex].Value.Type) & (long)fluidVTypes.Bits) != 0L)
            {
                ++nFluidVoxels_intern;

                int voxelInChunkIndex = deltaEntries[deltaEntryIndex].Key;
                chunkFluidData[voxelInChunkIndex].Volume = TerrainEngine.FluidVoxelData.VoxelToFluidVolume(deltaEntries[deltaEntryIndex].Value.Volume);
                // Logs when a non-zero voxel volume converts to zero fluid volume, meaning the
                // fluid would vanish in the conversion.
                if (chunkFluidData[voxelInChunkIndex].Volume == 0 && deltaEntries[deltaEntryIndex].Value.Volume != 0)
                {
                    Debug.LogError("bad delta upack");
                }
            }
        }

        nFluidVoxels += nFluidVoxels_intern;
    }

    /// <summary>
    /// Dense pass over every voxel of a chunk; the fluid array is indexed like the voxel array, so
    /// it must be at least as long. A null chunk adds nothing to the count.
    /// </summary>
    private static void Generate_InitializeFluidsFromVoxelData(ByteData[] chunkVoxelData, FluidVoxelData[] chunkFluidData, VTypeBitSet fluidVTypes, ref int nFluidVoxels)
    {
        if (chunkVoxelData == null)
            return;

        int nFluidVoxels_intern = 0;

        for (int voxelInChunkIndex = 0; voxelInChunkIndex < chunkVoxelData.Length; ++voxelInChunkIndex)
        {
            if (((1L << chunkVoxelData[voxelInChunkIndex].Type) & (long)fluidVTypes.Bits) != 0L)
            {
                ++nFluidVoxels_intern;

                chunkFluidData[voxelInChunkIndex].Volume = TerrainEngine.FluidVoxelData.VoxelToFluidVolume(chunkVoxelData[voxelInChunkIndex].Volume);
                if (chunkFluidData[voxelInChunkIndex].Volume == 0 && chunkVoxelData[voxelInChunkIndex].Volume != 0)
                {
                    Debug.LogError("bad data unpack");
                }
            }
        }

        nFluidVoxels += nFluidVoxels_intern;
    }
}
