/*
 * Generates cave veins in one world block by handing each chunk that has cave data to that cave's
 * vein generation. It looks up the block's caves from the island settings and returns at once when
 * none lie inside the block. Otherwise it walks the chunk grid, computing each chunk's world
 * position and fetching its voxel array. One dictionary keyed by AssetID is created per call and
 * passed to every chunk, so whatever GenerateVeinChunk stores in it is shared across the block's
 * chunks.
 */
using System.Collections.Generic;
using UnityEngine;
using LibNoise;
using TerrainEngine;

namespace ylands
{
    public class VeinGenerator
    {
        public const float CaveOuterWallWidth = 2;

        private YlandSettings _ylandSettings;
        private YlandNoiseBuildContext _noiseBuilder;

        public VeinGenerator(YlandSettings ylandSettings, YlandNoiseBuildContext noiseBuilder)
        {
            _ylandSettings = ylandSettings;
            _noiseBuilder = noiseBuilder;
        }

        public void GenerateVeins(TerrainEngine.WorldBlockGenerationContext context, TaskThread Thread, ref int cancel)
        {
            GenerateVeins(context.Block, Thread, context);
        }

        private void GenerateVeins(TerrainEngine.TerrainDatas terrainDatas, TaskThread thread, TerrainEngine.WorldBlockGenerationContext context)
        {
            CaveBlockData cavesInBlock = _ylandSettings.mVeins.GetCaves(terrainDatas.Coordinates);
            if (!cavesInBlock.AnyCavesInsideBlock)
                return;

            TerrainEngine.TerrainInformation terrainInformation = terrainDatas.Information;
            int chunkDataIndex;
            Vector3 blockWorldPosition = terrainInformation.GetBlockWorldPosition(terrainDatas.Coordinates);
            // The loop bounds and chunk width are fixed here, while the chunk index uses
            // terrainInformation.ChunksPerBlock, so both must describe the same 8 x 8 x 8 grid of
            // 12 unit chunks.
            const int chunksPerBlockDim = 8;
            const float chunkWidth = 12;
            Vector3 chunkWorldOffset;
            Dictionary<AssetID, IModule> dikHeightGeneratorByTexArt = new Dictionary<AssetID, IModule>();
            for (int chunkX = 0; chunkX < chunksPerBlockDim; ++chunkX)
            {
                chunkWorldOffset.x = chunkX * chunkWidth;
                for (int chunkY = 0; chunkY < chunksPerBlockDim; ++chunkY)
                {
                    chunkWorldOffset.y = chunkY * chunkWidth;
                    for (int chunkZ = 0; chunkZ < chunksPerBlockDim; ++chunkZ)
                    {
                        chunkWorldOffset.z = chunkZ * chunkWidth;
                        VectorI3 chunkCoord = new VectorI3(chunkX, chunkY, chunkZ);
                        chunkDataIndex = TerrainDatas.GetChunkDataIndex(chunkCoord, terrainInformation.ChunksPerBlock);
                        // Chunk data is requested before the cave lookup, so it is fetched for
                        // every chunk of the block.
                        ByteData[] chunkData = terrainDatas.GetChunkDataOrAllocate(chunkDataIndex);
                        
                        CaveChunkData cave = cavesInBlock.GetCaveData(chunkCoord);
                        if (cave == null)
                            continue;

                        // The origin passed is the block's world position plus this chunk's
                        // offset; for example, chunk (1, 0, 2) sits 12 units along x and 24 along
                        // z.
                        cave.GenerateVeinChunk(blockWorldPosition + chunkWorldOffset, chunkCoord, chunkData, dikHeightGeneratorByTexArt, _noiseBuilder);
                    }
                }
            }
        }
    }
}
