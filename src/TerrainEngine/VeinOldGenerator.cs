/*
 * Carves ore veins into freshly generated terrain blocks, one voxel column at a time.
 * SetupYlandVeinGenerator flattens the per-biotope vein lists from a VeinOldGeneratorConfig into
 * three parallel arrays: occurrence noises, thresholds and vein settings. It records each
 * biotope's contiguous slice of those arrays in a map keyed by biotope ID. Generate reads the
 * block's cached biome data, and OnPostprocessHeightMap then looks up each column's main biotope.
 * It tests every vein in that biotope's slice and writes the vein voxels through
 * SetBlockDataColumn.
 */
namespace TerrainEngine
{
    using System.Collections.Generic;
    using UnityEngine;
    using ylands;
    using LibNoise;

    public class VeinOldGenerator
    {
        public VeinOldGenerator(IntMap<BiotopeVeins> biotopeIdToVeinInfo, IModule[] occurenceNoises, float[] occurenceThresholds, VeinOldInfo[] veinInfos)
        {
            _biotopeIdToVeinInfo = biotopeIdToVeinInfo;
            _occurenceNoises = occurenceNoises;
            _occurenceThresholds = occurenceThresholds;
            _veinInfos = veinInfos;
        }

        /// <summary>
        /// All noise modules come from the builder's cache, so identical noise definitions share
        /// one module. Each biotope's veins are appended back to back, so the slice [StartIndex,
        /// StartIndex + Count) indexes all three arrays alike.
        /// </summary>
        public static VeinOldGenerator SetupYlandVeinGenerator(VeinOldGeneratorConfig config, NoiseBuildContext noiseBuilder)
        {
            IntMap<BiotopeVeins> indexes = new IntMap<BiotopeVeins>(50);
            List<IModule> noises = new List<IModule>();
            List<float> tresholds = new List<float>();
            List<VeinOldInfo> veins = new List<VeinOldInfo>();
            foreach (var kv in config.Occurances) {
                Biotope biotope = kv.Key;
                VeinOldOccurence[] veinInfos = kv.Value;
                int startIndex = noises.Count;
                for (int i = 0; i < veinInfos.Length; i++) {
                    noises.Add(noiseBuilder.GetCachedOrCreate(veinInfos[i].OccurrenceNoise));
                    tresholds.Add(veinInfos[i].VeinTreshold);

                    VeinOldInfo veinInfo = new VeinOldInfo() {
                        AboveSurface = veinInfos[i].AboveSurface,
                        VeinDepth = veinInfos[i].VeinDepth,
                        VeinStrength =  veinInfos[i].VeinStrength,
                        SurfaceTreshold = veinInfos[i].VeinSurfaceTreshold,
                        TopStructureScale = veinInfos[i].TopStructureScale,
                        BottomStructureScale = veinInfos[i].BottomStructureScale,
                        VoxelId = (byte)veinInfos[i].VeinVoxel.ID.m_Id,
                        VoxelType = veinInfos[i].VeinVoxel.VoxelType,
                        OnSurface = veinInfos[i].OnSurface,
                        ClearTopLayer = veinInfos[i].ClearTopLayer,
                        TopStructureOnSurface = veinInfos[i].TopStructureOnSurface,
                        UseOccurenceNoiseForSurface = veinInfos[i].UseOccurenceNoiseForSurface,
                    };

                    if (veinInfos[i].SurfaceNoise != null)
                        veinInfo.SurfaceNoise = noiseBuilder.GetCachedOrCreate(veinInfos[i].SurfaceNoise);
                    if (veinInfos[i].TopStructureNoise != null)
                        veinInfo.TopStructureNoise = noiseBuilder.GetCachedOrCreate(veinInfos[i].TopStructureNoise);
                    if (veinInfos[i].BottomStructureNoise != null)
                        veinInfo.BottomStructureNoise = noiseBuilder.GetCachedOrCreate(veinInfos[i].BottomStructureNoise);

                    veins.Add(veinInfo);
                }
                // StartIndex and Count are stored as ushort, so the slices are only correct while
                // the total number of veins stays below 65536.
                int veinCount = noises.Count - startIndex;
                indexes.Set((int)biotope.ID, new BiotopeVeins() {
                    StartIndex = (ushort)startIndex,
                    Count = (ushort)veinCount,
                });
            }
            return new VeinOldGenerator(indexes, noises.ToArray(), tresholds.ToArray(), veins.ToArray());
        }

        // depends on: biomes, heightmap
        // writes: terrain voxels
        public void Generate(WorldBlockGenerationContext context, TaskThread thread, ref int cancel)
        {
            TerrainDatas terrain = context.Block;
            PersistentBiomeData persistentData = terrain.GetCachedBiomeData(true, thread);
            OnPostprocessHeightMap(terrain, persistentData, thread);
        }

        /// <summary>
        /// Writes voxels for block-local rows y up to yEnd (exclusive) in column x,z, walking one
        /// chunk at a time. filledness is 127.5 * volume truncated to a byte, so volume 2 gives 255
        /// and volume 0 gives 0.
        /// </summary>
        static void SetBlockDataColumn(TerrainDatas Block, int x, int y, int z, int chunkX, int chunkZ, int yEnd, float volume, byte vtype) {
            TerrainInformation i = Block.Information;
            int upOff = Block.ChunkDataOffsetUp;
            int yStart, yLimit, cIndex, vIndex;
            byte filledness = (byte)(127.5f * volume);
            // A clearing write (type 0, filledness 0) skips chunks that were never allocated. Such
            // chunks stay unallocated instead of being created only to hold empty voxels.
            bool cannotFillWithNothing = filledness == 0 && vtype == 0;
            while (y < yEnd) {
                yStart = y / i.VoxelPerChunkY;
                VectorI3 chunk = new VectorI3(chunkX, yStart, chunkZ);
                cIndex = TerrainDatas.GetChunkDataIndex(chunk, i.ChunksPerBlock);
                if (cannotFillWithNothing && Block.GetChunkData(cIndex) == null) {
                    // Jumps y to the first row of the next chunk. For example, with 16 rows per
                    // chunk, y = 20 jumps to 32.
                    y = (yStart + 1) * i.VoxelPerChunkY;
                    continue;
                }
                ByteData[] cdata = Block.GetChunkDataOrAllocate(cIndex);
                vIndex = TerrainDatas.CoordToAddress(new VectorI3(x,y,z) - chunk * i.VoxelsPerChunk, i.VoxelsPerChunk);
                // Caps this pass at the chunk's top row, so that vIndex, which steps by the
                // chunk's up offset, never leaves cdata.
                yLimit = Mathf.Min(yEnd, (yStart + 1) * i.VoxelPerChunkY);
                while (y < yLimit) {
                    cdata[vIndex] = new ByteData(vtype, filledness);
                    vIndex += upOff;
                    y++;
                }
            }
        }

        /// <summary>
        /// Heights and MainBiotopes are indexed by j = x * VoxelCountZ + z, because z is the inner
        /// loop and j advances with it.
        /// </summary>
        void OnPostprocessHeightMap(TerrainDatas Block, PersistentBiomeData persistentData, TaskThread Thread)
        {
            float[] hMap = persistentData.Heights;
            int[] mainBiotopes = persistentData.MainBiotopes;

            for (int x = 0, j = 0; x < Block.VoxelCountX; ++x) {
                float wx = Block.GetWorldVoxelX(x);
                int chunkX = x / Block.Information.VoxelPerChunkX;
                for (int z = 0; z < Block.VoxelCountZ; ++z, ++j) {
                    int chunkZ = z / Block.Information.VoxelPerChunkX;
                    float wz = Block.GetWorldVoxelZ(z);
                    int bt = mainBiotopes[j];

                    // check if this biotope has veins
                    BiotopeVeins info;
                    if (!_biotopeIdToVeinInfo.TryGetValue(bt, out info))
                        continue;

                    // Rounds the height to the surface voxel: 10.3 gives 9 and 10.7 gives 10.
                    // Heights at or below 0 give 0.
                    int y = (int)hMap[j];
                    if (y > 0)
                        y = (hMap[j] - y) < 0.5f ? y - 1 : y;
                    else
                        y = 0;

                    // Veins are written in slice order, so a later vein overwrites an earlier one
                    // wherever their columns overlap.
                    for (int vi = info.StartIndex, l = vi + info.Count; vi < l; ++vi) {
                        // determine vein presence
                        float occur = (float)_occurenceNoises[vi].GetValue(wx, 0, wz);
                        if (occur < _occurenceThresholds[vi])
                            continue;

                        VeinOldInfo vein = _veinInfos[vi];

                        // determine surface/not surface
                        float surfOffset = occur;
                        // When the occurrence value is not reused for the surface test,
                        // SurfaceNoise must be set for this vein.
                        if (!vein.UseOccurenceNoiseForSurface)
                            surfOffset = (float)vein.SurfaceNoise.GetValue(wx, 0, wz);

                        float top;
                        bool onVeinSurface;
                        // A surface vein tops out AboveSurface voxels over the ground. A buried
                        // vein ends VeinDepth below it.
                        if (vein.OnSurface && surfOffset > vein.SurfaceTreshold) {
                            top = vein.AboveSurface + y;
                            onVeinSurface = true;
                        } else {
                            top = y - (float)vein.VeinDepth;
                            onVeinSurface = false;
                        }
                        // The top noise is skipped only for surface veins whose
                        // TopStructureOnSurface is off.
                        if (!onVeinSurface || vein.TopStructureOnSurface) {
                            if (vein.TopStructureNoise != null)
                                top += (float)(vein.TopStructureNoise.GetValue(wx, 0, wz) * vein.TopStructureScale);
                        }

                        // determine bottom of vein
                        float bottom = y - (float)vein.VeinDepth - (float)vein.VeinStrength;
                        if (vein.BottomStructureNoise != null)
                            bottom -= (float)(vein.BottomStructureNoise.GetValue(wx, 0, wz) * vein.BottomStructureScale);

                        // fill voxels
                        float volume = vein.VoxelType != VoxelTypes.TRANSLUCENT ? 2f : 0f;
                        // Converts world heights to block-local rows clamped to [0, VoxelCountY].
                        // yTop is exclusive, hence the +1. For example, y = 9 with depth 1,
                        // strength 1 and no noise gives top 8 and bottom 7. In a block starting at
                        // world y 0, that fills rows 7 and 8.
                        int yBottom = Mathf.Clamp((int)Mathf.Ceil(bottom) - Block.WorldVoxel.y, 0, Block.VoxelCountY);
                        int yTop = Mathf.Clamp((int)Mathf.Floor(top) + 1 - Block.WorldVoxel.y, 0, Block.VoxelCountY);
                        SetBlockDataColumn(Block, x, yBottom, z, chunkX, chunkZ, yTop, volume, vein.VoxelId);

                        // remove top voxels on surface veins
                        if (onVeinSurface && vein.ClearTopLayer) {
                            // Clears everything above the vein up to the block top. Since this is
                            // type 0 and volume 0, unallocated chunks are skipped.
                            SetBlockDataColumn(Block, x, yTop, z, chunkX, chunkZ, Block.VoxelCountY, 0, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A biotope's slice into the parallel vein arrays.
        /// </summary>
        public struct BiotopeVeins
        {
            public ushort StartIndex;
            public ushort Count;
        }

        /// <summary>
        /// Per-vein settings copied from VeinOldOccurence, with the noise definitions replaced by
        /// built modules.
        /// </summary>
        public struct VeinOldInfo
        {
            public IModule SurfaceNoise;
            public IModule TopStructureNoise;
            public IModule BottomStructureNoise;
            public int AboveSurface;
            public int VeinDepth;
            public int VeinStrength;
            public float SurfaceTreshold;
            public float TopStructureScale;
            public float BottomStructureScale;
            public byte VoxelId;
            public VoxelTypes VoxelType;
            public bool OnSurface;
            public bool ClearTopLayer;
            public bool TopStructureOnSurface;
            public bool UseOccurenceNoiseForSurface;
        }

        IModule[] _occurenceNoises;
        float[] _occurenceThresholds;
        VeinOldInfo[] _veinInfos;
        /// <summary>
        /// Keyed by biotope ID. Biotopes without an entry get no veins.
        /// </summary>
        IntMap<BiotopeVeins> _biotopeIdToVeinInfo;
    }
}
