/*
 * Fills a terrain block's chunk arrays with cave voxels. GenerateCaves fetches the block's cached
 * cave biome data and the cave layout for the block's coordinates. If the block has no caves, it
 * only marks the biome data as generated. Otherwise it walks an 8 by 8 by 8 grid of chunks and
 * ensures each chunk array exists. It then asks each chunk's CaveChunkData to generate into that
 * array, using a noise position offset from the block's world position and one module cache shared
 * by all chunks of the call.
 */
using LibNoise;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
    public class CaveGenerator
    {
        private YlandSettings _ylandSettings;
        private YlandNoiseBuildContext _noiseBuilder;
        public const float CaveOuterWallWidth = 2.0f;

        public CaveGenerator(YlandSettings ylandSettings, YlandNoiseBuildContext noiseBuilder)
        {
            _ylandSettings = ylandSettings;
            _noiseBuilder = noiseBuilder;
        }

        public void GenerateCaves(WorldBlockGenerationContext context, TaskThread Thread, ref int cancel)
        {
            GenerateCaves(context.Block, Thread, context);
        }

        private void GenerateCaves(TerrainDatas terrainDatas, TaskThread thread, WorldBlockGenerationContext context)
        {
            PersistentCaveBiomeData persistentBiome = ylands.TerrainBlockExt.GetCachedCaveBiomeData(terrainDatas);
            persistentBiome._AllocateDataArrays();
            CaveBlockData caveData = _ylandSettings.mCaves.GetCaves(terrainDatas.Coordinates);
            // Both exits set IsGenerated, so a block without caves counts as done without
            // allocating any chunk arrays.
            if (!caveData.AnyCavesInsideBlock)
            {
                persistentBiome.IsGenerated = true;
                return;
            }

            TerrainInformation info = terrainDatas.Information;
            int chunkDataIndex;
            Vector3 noiseOffsetCorner = info.GetBlockWorldPosition(terrainDatas.Coordinates);

            Vector3 noiseOffset;

            // Shared by every chunk call below, so modules looked up by AssetID can be reused
            // within this block.
            var moduleCache = new Dictionary<AssetID, IModule>();

            // Loop over all chunks
            for (var chunkX = 0; chunkX < 8; chunkX++)
            {
                // Offsets advance 12 units per chunk index, so chunk (1,2,3) samples at the block
                // corner plus (12,24,36).
                noiseOffset.x = chunkX*12f;

                for (var chunkY = 0; chunkY < 8; chunkY++)
                {
                    noiseOffset.y = chunkY * 12f;

                    for (var chunkZ = 0; chunkZ < 8; chunkZ++)
                    {
                        noiseOffset.z = chunkZ * 12f;

                        VectorI3 coordinate = new VectorI3(chunkX, chunkY, chunkZ);
                        //チャンクデータインデックス取得
                        chunkDataIndex = TerrainDatas.GetChunkDataIndex(coordinate, info.ChunksPerBlock);
                        //チャンクのByteData配列ゲット
                        TerrainEngine.ByteData[] chunkData = terrainDatas.GetChunkDataOrAllocate(chunkDataIndex);

                        // The chunk array is fetched, and allocated if missing, before this
                        // lookup, so chunks without cave data still end up allocated.
                        CaveChunkData cave = caveData.GetCaveData(coordinate);

                        if (cave == null)
                        {
                            continue;
                        }

                        cave.GenerateCaveChunk(noiseOffsetCorner + noiseOffset, coordinate, chunkData, persistentBiome, moduleCache, _noiseBuilder);
                    }
                }
            }

            // Set only after every chunk in the grid has been processed.
            persistentBiome.IsGenerated = true;
        }
    }
}
