using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine.Fluid {
    public static class FluidMarchingCubes {

        private class InputData
        {
            public const int PaddAfterXYZ = 2;
            public static readonly VectorI3 DataPaddAfter = new VectorI3(PaddAfterXYZ, PaddAfterXYZ, PaddAfterXYZ);
            public static readonly VectorI3 DataPaddBefore = new VectorI3(0, 0, 0);

            private class Shared
            {
                public readonly VectorI3 Size;
                public readonly Vector3[] Positions;
                public readonly ChunkNeighborhoodVoxelCopy[] Regions;

                public Shared(InputData input) {
                    Size = input.Size;
                    Positions = new Vector3[Size.size];
                    Vector3 origin = input.MarchingRegionBegin.ToVector3();
                    for (int x = 0, i = 0; x < Size.x; x++) {
                        for (int y = 0; y < Size.y; y++) {
                            for (int z = 0; z < Size.z; z++) {
                                Positions[i++] = new Vector3(x, y, z) - origin;
                            }
                        }
                    }
                    
                    Regions = ChunkNeighborhoodVoxelCopy.OverlappingBlock(input.VoxelsPerChunk, DataPaddBefore, DataPaddAfter, new VectorI3(0, 0, 0));
                }
            }

            public byte[] VTypes;
            public byte[] States;
            public float[] Volumes;
            public Vector3[] Positions;
            public VectorI3 Size;
            public VectorI3 VoxelsPerChunk;
            public ChunkNeighborhoodVoxelCopy[] Regions;

            public bool bArraysDirty;
            public readonly Vector3[] TempVertices = new Vector3[12];
            public readonly int[] TempIndices = new int[12];

            static private Shared _chachedShared;

            public VectorI3 MarchingRegionBegin { get { return DataPaddBefore; } }
            public VectorI3 MarchingRegionEnd { get { return MarchingRegionBegin + VoxelsPerChunk; } }

            public int OffsetForward { get { return 1; } }
            public int OffsetUp { get { return Size.z; } }
            public int OffsetRight { get { return Size.y * Size.z; } }

            public InputData() {
            }

            public void EnsureArraySizes(VectorI3 voxelsPerChunk) {
                if (States == null || VoxelsPerChunk != voxelsPerChunk ) {
                    VoxelsPerChunk = voxelsPerChunk;
                    Size = voxelsPerChunk + DataPaddAfter
                                          + DataPaddBefore;

                    var total = Size.size;
                    States = new byte[total];
                    Volumes = new float[total];
                    VTypes = new byte[total];

                    var shared = _chachedShared;
                    if (shared == null || shared.Size != Size) {
                        _chachedShared = shared = new Shared(this);
                    }
                    Positions = shared.Positions;
                    Regions = shared.Regions;
                }
            }

            public void ClearArraysIfNeeded() {
                if (bArraysDirty) {
                    Array.Clear(States, 0, States.Length);
                    Array.Clear(Volumes, 0, Volumes.Length);
                    Array.Clear(VTypes, 0, VTypes.Length);
                    bArraysDirty = false;
                }
            }
        }

        const byte kStateBitFull = 1 << 0;
        const byte kStateBitSkipCell = 1 << 2;
        const byte kIsoLevelByte = 64;
        const byte kIsoFixByte = kIsoLevelByte - 6;
        const float isolevel = 0.5f;

        public static bool GenerateFluidMesh(TaskThread thread, TerrainChunk chunk, byte fluidVType, MeshData outData) {

            var input = LoadInputData(thread, chunk, fluidVType);
            if (input == null) {
                return false;
            }

#if MARCHING_CUBES_IGNORE_EMPTY
            SkipCellsWithoutAir(input);
#endif
            var vertices = new SList<Vector3>(1024);
            var indices = new SList<int>(1024);
            GenerateFluidTriangles(chunk, input, ref vertices, ref indices);
            
            if (vertices.Count == 0) {
                vertices.ClearAndRelease();
                indices.ClearAndRelease();
                return false;
            }

            if (outData.Vertices == null)
                outData.Vertices = new List<Vector3>(0);

            ListUtility.ReleaseDataToList(ref vertices, outData.Vertices);

            outData.Indices = PoolManager.UPool.GetIndicesArray(1);
            if (outData.Indices[0] == null)
                outData.Indices[0] = new List<int>(0);
            ListUtility.ReleaseDataToList(ref indices, outData.Indices[0]);

            return true;
        }

        public static void GetDirtyChunks(List<ChunkFluidChangeInfo> changedChunks, VectorI3 voxelsPerChunk, ChunkRefMap<ChunkFluidBuildInfo> outChunks) {
            for (int k = 0; k < changedChunks.Count; k++) {
                var chunk = changedChunks[k].Chunk;
                var regionMin = changedChunks[k].RegionMin;
                var fluidBits = changedChunks[k].ChangedFluids;
                int i;

                i = outChunks.FindOrCreateDefault(chunk.Ref);
                outChunks.Entries[i].Value.MeshesToBuild.Bits |= fluidBits.Bits;

                // 01 00 00
                TerrainChunkRef adjRef = default(TerrainChunkRef);
                if (regionMin .x < 2) {
                    if (chunk.GetAdjacentChunkRef(0, 1, 1, ref adjRef)) {
                        i = outChunks.FindOrCreateDefault(adjRef);
                        outChunks.Entries[i].Value.MeshesToBuild.Bits |= fluidBits.Bits;
                    }
                }
                // 10 01 00
                if (regionMin.y < 2) {
                    if (chunk.GetAdjacentChunkRef(1, 0, 1, ref adjRef)) {
                        i = outChunks.FindOrCreateDefault(adjRef);
                        outChunks.Entries[i].Value.MeshesToBuild.Bits |= fluidBits.Bits;
                    }
                }
                // 11 10 01
                if (regionMin.z < 2) {
                    if (chunk.GetAdjacentChunkRef(1, 1, 0, ref adjRef)) {
                        i = outChunks.FindOrCreateDefault(adjRef);
                        outChunks.Entries[i].Value.MeshesToBuild.Bits |= fluidBits.Bits;
                    }
                }

                // 00 01 00
                if (regionMin.x < 2 && regionMin.y < 2 && chunk.GetAdjacentChunkRef(0, 0, 1, ref adjRef)) {
                    i = outChunks.FindOrCreateDefault(adjRef);
                    outChunks.Entries[i].Value.MeshesToBuild.Bits |= fluidBits.Bits;
                }

                // 01 10 00
                if (regionMin.x < 2 && regionMin.z < 2 && chunk.GetAdjacentChunkRef(0, 1, 0, ref adjRef)) {
                    i = outChunks.FindOrCreateDefault(adjRef);
                    outChunks.Entries[i].Value.MeshesToBuild.Bits |= fluidBits.Bits;
                }

                // 10 11 10
                if (regionMin.y < 2 && regionMin.z < 2 && chunk.GetAdjacentChunkRef(1, 0, 0, ref adjRef)) {
                    i = outChunks.FindOrCreateDefault(adjRef);
                    outChunks.Entries[i].Value.MeshesToBuild.Bits |= fluidBits.Bits;
                }
                // 00 00 00
                if (regionMin.x < 2 && regionMin.y < 2 && regionMin.z < 2 && chunk.GetAdjacentChunkRef(0, 0, 0, ref adjRef)) {
                    i = outChunks.FindOrCreateDefault(adjRef);
                    outChunks.Entries[i].Value.MeshesToBuild.Bits |= fluidBits.Bits;
                }
            }
        }

        public static void GetChunksToBuild(FluidBlockData fluidBlock, IntMap<ChunkFluidBuildInfo> outChunks)
        {
            int strideX, strideY, strideZ;
            var chunksPerBlock = fluidBlock.Terrain.Information.ChunksPerBlock;
            TerrainDatas.GetOffsets(chunksPerBlock, out strideX, out strideY, out strideZ);

            var changedMask = new ChunkFluidBuildInfo {MeshesToBuild = {Bits = -1}};
            for (var x = 1; x < chunksPerBlock.x; x++) {
                for (var y = 1; y < chunksPerBlock.y; y++) {

                    var i = TerrainDatas.CoordToAddress(x, y, 1, chunksPerBlock);
                    var z = chunksPerBlock.z - 1;
                    while (z > 0) {
                        if (fluidBlock.HasData(i)) {
                            outChunks.Set(i, changedMask); // 000 => 111 = all affected
                            outChunks.Set(i - strideX, changedMask); // 100
                            outChunks.Set(i - strideY, changedMask); // 010
                            outChunks.Set(i - strideZ, changedMask); // 001
                            outChunks.Set(i - strideZ - strideY, changedMask); // 011
                            outChunks.Set(i - strideZ - strideX, changedMask); // 101
                            outChunks.Set(i - strideX - strideY, changedMask); // 110
                            outChunks.Set(i - strideX - strideY - strideZ, changedMask); // 111
                        }
                        z--;
                        ++i;
                    }
                }
            }

            // x = 0 has no more borders from other chunks, because there are no more chunks in x=-1
            for (int y = 0; y < chunksPerBlock.y; y++) {
                int z = 0;

                int addr = TerrainDatas.CoordToAddress(0, y, z, chunksPerBlock);
                while (z < chunksPerBlock.z) {
                    if (fluidBlock.HasData(addr)) {
                        outChunks.Set(addr, changedMask);
                        if (z > 0)
                            outChunks.Set(addr - strideZ, changedMask); // 001
                        if (y > 0)
                            outChunks.Set(addr - strideY, changedMask); // 010
                        if (z > 0 && y > 0)
                            outChunks.Set(addr - strideZ - strideY, changedMask); // 011
                    }
                    z++;
                    addr++;
                }
            }

            // y = 0 has no more borders from other chunks, because there are no more chunks in y=-1
            for (int x = 1; x < chunksPerBlock.x; x++) {
                int z = 0;

                var addr = TerrainDatas.CoordToAddress(x, 0, z, chunksPerBlock);
                while (z < chunksPerBlock.z) {
                    if (fluidBlock.HasData(addr)) {
                        outChunks.Set(addr, changedMask);
                        if (z > 0)
                            outChunks.Set(addr - strideZ, changedMask); // 001
                        if (x > 0)
                            outChunks.Set(addr - strideX, changedMask); // 100
                        if (z > 0 && x > 0)
                            outChunks.Set(addr - strideZ - strideX, changedMask); // 101
                    }
                    z++;
                    addr++;
                }
            }

            // z = 0 has no more borders from other chunks, because there are no more chunks in z=-1
            for (int x = 0; x < chunksPerBlock.x; x++) {
                int y = 0;

                var addr = TerrainDatas.CoordToAddress(x, y, 0, chunksPerBlock);
                while (y < chunksPerBlock.y) {
                    if (fluidBlock.HasData(addr)) {
                        outChunks.Set(addr, changedMask);
                        if (x > 0)
                            outChunks.Set(addr - strideX, changedMask); // 100
                        if (y > 0)
                            outChunks.Set(addr - strideY, changedMask); // 010
                        if (y > 0 && x > 0)
                            outChunks.Set(addr - strideX - strideY, changedMask); // 110
                    }
                    y++;
                    addr += strideY;
                }
            }
        }

        #region Gathering Data From Chunks
        static InputData LoadInputData(TaskThread thread, TerrainChunk chunk, byte vType) {
            var input = thread.GetOrCreateThreadLocal<InputData>();
            input.EnsureArraySizes(chunk.Block.Information.VoxelsPerChunk);
            input.ClearArraysIfNeeded();
            var states = input.States;
            var volumes = input.Volumes;
            var vtypes = input.VTypes;

            var numActiveVoxels = 0;
            var anyRegionChunkExists = false;
            foreach (var cp in input.Regions) {
                var regionChunk = chunk[cp.ChunkOffset.x, cp.ChunkOffset.y, cp.ChunkOffset.z];
                if (!regionChunk.IsValid) {
                    continue;
                }

                var regionBlock = regionChunk.Block.Voxels;
                var regionCustomBlock = regionBlock.GetCustomData<FluidBlockData>();
                var fluidChunk = regionCustomBlock != null ? regionCustomBlock.GetChunkData(regionChunk.ChunkId) : null;
                var voxelChunk = regionBlock.GetChunkData(regionChunk.ChunkId);

                if (voxelChunk == null) {
                    continue;
                }

                anyRegionChunkExists = true;
                
                for (var x = 0; x < cp.Size.x; x++) {
                    for (var y = 0; y < cp.Size.y; y++) {
                        int chunkId = 0;
                        var from = TerrainDatas.CoordToAddress(cp.ChunkBegin.x + x, cp.ChunkBegin.y + y, cp.ChunkBegin.z + chunkId, input.VoxelsPerChunk);
                        var to = TerrainDatas.CoordToAddress(cp.DataBegin.x + x, cp.DataBegin.y + y, cp.DataBegin.z + chunkId, input.Size);

                        for (; chunkId < cp.Size.z; chunkId++) {
                            if (voxelChunk[from].Volume >= kIsoLevelByte) {
                                // if volume is below kIsoLevelByte (64) threat as empty
                                vtypes[to] = voxelChunk[from].Type;
                                if (voxelChunk[from].Type == vType) {
                                    volumes[to] = voxelChunk[from].Volume / 127.5f;
                                    states[to] = kStateBitFull;
                                    ++numActiveVoxels;
                                } else {
                                    volumes[to] = 0.45f;
                                }
                            }
                            ++from;
                            ++to;
                        }
                    }
                }
            }
            input.bArraysDirty = anyRegionChunkExists;
            return numActiveVoxels > 0 ? input : null;
        }

        static void SkipCellsWithoutAir(InputData input)
        {
            var min = input.MarchingRegionBegin;
            var max = input.Size - new VectorI3(1, 1, 1);
            int offsetUp = input.OffsetUp;
            int offsetRight = input.OffsetRight;
            int offsetForward = input.OffsetForward;

            int combinedOffset = offsetRight + offsetUp;
            var vtypes = input.VTypes;
            var states = input.States;
            for (var x = min.x; x < max.x; ++x)
                for (var y = min.y; y < max.y; ++y) {
                    var voxelIdxZ0 = TerrainDatas.CoordToAddress(x, y, min.z, input.Size);
                    var voxelIdxZ1 = TerrainDatas.CoordToAddress(x, y, min.z, input.Size) + offsetForward;
                    for (var z = max.z - min.z; z > 0; --z, ++voxelIdxZ0, ++voxelIdxZ1) {
                        if (vtypes[voxelIdxZ0] == 0 | vtypes[voxelIdxZ0 + offsetRight] == 0 | vtypes[voxelIdxZ0 + offsetUp] == 0 | vtypes[voxelIdxZ0 + combinedOffset] == 0 |
                            vtypes[voxelIdxZ1] == 0 | vtypes[voxelIdxZ1 + offsetRight] == 0 | vtypes[voxelIdxZ1 + offsetUp] == 0 | vtypes[voxelIdxZ1 + combinedOffset] == 0) {
                            continue;
                        }
                        states[voxelIdxZ0] |= kStateBitSkipCell;
                    }
                }
        }

        #endregion

        #region 'Marching' Cube Math

        private static void GenerateFluidTriangles(TerrainChunk chunk, InputData input, ref SList<Vector3> vertices, ref SList<int> indices)
        {
            const float scale = 1f / 2 * 1.5f;
            var min = input.MarchingRegionBegin;
            var max = input.MarchingRegionEnd;
            var size = input.Size;
            var states = input.States;

            for (int x = min.x; x < max.x; ++x) {
                for (int y = min.y; y < max.y; ++y) {
                    int z = min.z;
                    var idx = TerrainDatas.CoordToAddress(x, y, z, size.x, size.y, size.z);
                    for (; z < max.z; ++idx, ++z) {
                        // some neighbor was solid => skip this cell
                        if ((states[idx] & kStateBitSkipCell) != 0) {
                            continue;
                        }

                        GetCellFluidTriangles(idx, input, scale, ref vertices, ref indices);
                    }
                }
            }
        }

        private static bool GetCellFluidTriangles(int id, InputData input, float scale, ref SList<Vector3> outVertices, ref SList<int> outIndices)
        {
            var offsetExtraX = input.OffsetRight;
            var offsetExtraZ = input.OffsetUp;
            var offsetFinalY = input.OffsetForward;

            var oi = new[] {
                id,                                        // A
                id + offsetExtraX,              // B
                id + offsetExtraZ + offsetExtraX, // C
                id + offsetExtraZ,               // D
                
                id + offsetFinalY,             // E
                id + offsetFinalY + offsetExtraX,   // F
                id + offsetFinalY + offsetExtraZ + offsetExtraX,  // G
                id + offsetFinalY + offsetExtraZ,  // H
            };

            var states = input.States;
            var cubeindex = 0;
            // assign bits
            cubeindex = 255 & ((states[oi[0]] & kStateBitFull)
                      | ((states[oi[1]] & kStateBitFull) << 1)
                      | ((states[oi[2]] & kStateBitFull) << 2)
                      | ((states[oi[3]] & kStateBitFull) << 3)
                      | ((states[oi[4]] & kStateBitFull) << 4)
                      | ((states[oi[5]] & kStateBitFull) << 5)
                      | ((states[oi[6]] & kStateBitFull) << 6)
                      | ((states[oi[7]] & kStateBitFull) << 7));
            
            // no conflict between 00000000 == 11111111 => skip...
            if ((cubeindex ^ 255 & ((sbyte)((states[oi[0]] & kStateBitFull) << 7) >> 7)) == 0) {
                return false;
            }

            var volumes = input.Volumes;
            var volAtI0 = volumes[oi[0]];
            var volAtI1 = volumes[oi[1]];
            var volAtI2 = volumes[oi[2]];
            var volAtI3 = volumes[oi[3]];
            var volAtI4 = volumes[oi[4]];
            var volAtI5 = volumes[oi[5]];
            var volAtI6 = volumes[oi[6]];
            var volAtI7 = volumes[oi[7]];
            
            // interpolate verts
            var vertlist = input.TempVertices;
            var positions = input.Positions;
            var indlist = input.TempIndices;
            var edgeflags = MarchingCubesTables.EdgeTableFast[cubeindex >= 128 ? (~cubeindex & 255) : cubeindex];
            
            if ((edgeflags & (1 << 0)) > 0) {
                indlist[0] = -1;
                vertlist[0] = Vector3.Lerp(positions[oi[0]], positions[oi[1]], (isolevel - volAtI0) / (volAtI1 - volAtI0)) * scale;
            }
            if ((edgeflags & (1 << 1)) > 0) {
                indlist[1] = -1;
                vertlist[1] = Vector3.Lerp(positions[oi[1]], positions[oi[2]], (isolevel - volAtI1) / (volAtI2 - volAtI1)) * scale;
            }
            if ((edgeflags & (1 << 2)) > 0) {
                indlist[2] = -1;
                vertlist[2] = Vector3.Lerp(positions[oi[2]], positions[oi[3]], (isolevel - volAtI2) / (volAtI3 - volAtI2)) * scale;
            }
            if ((edgeflags & (1 << 3)) > 0) {
                indlist[3] = -1;
                vertlist[3] = Vector3.Lerp(positions[oi[3]], positions[oi[0]], (isolevel - volAtI3) / (volAtI0 - volAtI3)) * scale;
            }
            if ((edgeflags & (1 << 4)) > 0) {
                indlist[4] = -1;
                vertlist[4] = Vector3.Lerp(positions[oi[4]], positions[oi[5]], (isolevel - volAtI4) / (volAtI5 - volAtI4)) * scale;
            }
            if ((edgeflags & (1 << 5)) > 0) {
                indlist[5] = -1;
                vertlist[5] = Vector3.Lerp(positions[oi[5]], positions[oi[6]], (isolevel - volAtI5) / (volAtI6 - volAtI5)) * scale;
            }
            if ((edgeflags & (1 << 6)) > 0) {
                indlist[6] = -1;
                vertlist[6] = Vector3.Lerp(positions[oi[6]], positions[oi[7]], (isolevel - volAtI6) / (volAtI7 - volAtI6)) * scale;
            }
            if ((edgeflags & (1 << 7)) > 0) {
                indlist[7] = -1;
                vertlist[7] = Vector3.Lerp(positions[oi[7]], positions[oi[4]], (isolevel - volAtI7) / (volAtI4 - volAtI7)) * scale;
            }
            if ((edgeflags & (1 << 8)) > 0) {
                indlist[8] = -1;
                vertlist[8] = Vector3.Lerp(positions[oi[0]], positions[oi[4]], (isolevel - volAtI0) / (volAtI4 - volAtI0)) * scale;
            }
            if ((edgeflags & (1 << 9)) > 0) {
                indlist[9] = -1;
                vertlist[9] = Vector3.Lerp(positions[oi[1]], positions[oi[5]], (isolevel - volAtI1) / (volAtI5 - volAtI1)) * scale;
            }
            if ((edgeflags & (1 << 10)) > 0) {
                indlist[10] = -1;
                vertlist[10] = Vector3.Lerp(positions[oi[2]], positions[oi[6]], (isolevel - volAtI2) / (volAtI6 - volAtI2)) * scale;
            }
            if ((edgeflags & (1 << 11)) > 0) {
                indlist[11] = -1;
                vertlist[11] = Vector3.Lerp(positions[oi[3]], positions[oi[7]], (isolevel - volAtI3) / (volAtI7 - volAtI3)) * scale;
            }

            int vertIndex;
            Vector3 v0, v1, v2;
            int triIndex = cubeindex * 3 * 2;
            for (;;) {
                var f = MarchingCubesTables.TriTableFast[triIndex];
                if (f < 0)
                    break;
                vertIndex = f & 15;
                var vi1 = (f >> 4) & 15;
                var vi2 = (f >> 8) & 15;

                v0 = vertlist[vertIndex];
                v1 = vertlist[vi1];
                v2 = vertlist[vi2];
                
                AddVertex(v0, ref indlist[vertIndex], ref outVertices, ref outIndices);
                AddVertex(v2, ref indlist[vi2], ref outVertices, ref outIndices);
                AddVertex(v1, ref indlist[vi1], ref outVertices, ref outIndices);

                ++triIndex;
            }

            return true;
        }

        private static void AddVertex(Vector3 vertex, ref int index, ref SList<Vector3> vertices, ref SList<int> indices) {
            if (index < 0) {
                var buf = vertices._data;
                for (int i = vertices.Count - 1; i >= 0; i--) {
                    if (buf[i] == vertex) {
                        index = i;
                        break;
                    }
                }
                if (index < 0) {
                    index = vertices.Count;
                    vertices.Add(vertex);
                }
            }
            indices.Add(index);
        }

        #endregion
    }
}
