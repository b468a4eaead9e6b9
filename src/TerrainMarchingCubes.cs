/*
 * Builds a flat-shaded marching-cubes mesh for one terrain chunk, and decides which neighboring
 * chunks and blocks that mesh depends on. GenerateTerrainMesh first calls
 * PrepareTerrainMarchingInput, which copies the chunk plus one padding layer into a per-thread
 * InputData, marks full samples and picks per-cube voxel types. It then calls
 * GenerateTerrainTriangles, which walks every cube and asks GetTerrainTriangles for its triangles,
 * and finally computes normals, runs the post-processor and moves the buffers into MeshData.
 * GetDirtyChunks, IsReadyToBuildTerrain and AddImplicitlyLoadedBlocks all follow from the grid
 * reading one extra sample layer past the chunk on +x, +y and +z.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

public static class TerrainMarchingCubes
{
    /// <summary>
    /// Key under which each TaskThread stores its own reusable InputData, so buffers are allocated
    /// once per thread rather than once per chunk.
    /// </summary>
    public static object TlsKeyInputData = new object();
    /// <summary>
    /// Threshold on the scaled volume, which ranges 0 to 2. A sample at or above it with a non-zero
    /// type counts as full.
    /// </summary>
    public const float isolevel = 0.5f;
    public const float isofix = .45f;
    public const byte kIsoLevelByte = 64;

    public static readonly int[] _edgeTable = MarchingCubesTables._edgeTable;
    public static readonly int[,] _triTable = MarchingCubesTables._triTable;

    /// <summary>
    /// Per-thread scratch grid holding one chunk's samples plus one padding layer after it on each
    /// axis. EnsureArraySizes must run before any array is read.
    /// </summary>
    private class InputData
    {
        public const int PaddAfterXYZ = 1;

        public static readonly VectorI3 DataPaddAfter = new VectorI3(PaddAfterXYZ, PaddAfterXYZ, PaddAfterXYZ);
        public static readonly VectorI3 DataPaddBefore = new VectorI3(0, 0, 0);

        /// <summary>
        /// Holds geometry that depends only on Size, so one instance is cached statically and
        /// shared by every InputData of that size.
        /// </summary>
        class Shared
        {
            public readonly VectorI3 Size;
            public readonly Vector3[] Positions;
            public readonly ChunkNeighborhoodVoxelCopy[] Regions;
            public Shared(InputData input)
            {
                Size = input.Size;
                Positions = new Vector3[Size.size];

                Vector3 offset = input.MarchingRegionBegin.ToVector3();

                // Fills positions with z fastest, then y, then x, the order that the id++ steps in
                // the z loops elsewhere rely on. Because MarchingRegionBegin is zero, each
                // position equals the sample's integer coordinate.
                for (int x = 0, id = 0; x < Size.x; x++)
                    for (int y = 0; y < Size.y; y++)
                        for (int z = 0; z < Size.z; z++)
                            Positions[id++] = new Vector3(x, y, z) - offset;

                // Regions describe which part of which neighboring chunk is copied to which place
                // in the padded grid.
                Regions = ChunkNeighborhoodVoxelCopy.OverlappingBlock(
                    input.VoxelsPerChunk,
                    DataPaddBefore,
                    DataPaddAfter,
                    new VectorI3(0, 0, 0)
                );
            }
        }

        public VectorI3 Size;
        public VectorI3 VoxelsPerChunk;

        public int nMaxSubmeshes;
        public bool[] ActiveSubMesh;

        public byte[] VTypes;
        public byte[] PaletteVTypes;
        public byte[] SubmeshClasses;
        public byte[] States;
        public float[] Volumes;

        public Vector3[] Positions;
        /// <summary>
        /// Scratch space for the twelve edge crossing points of the current cube. Only the slots
        /// flagged by the cube's edge mask are rewritten, so the other slots hold values left from
        /// earlier cubes.
        /// </summary>
        public readonly Vector3[] TempVertices = new Vector3[12];

        public ChunkNeighborhoodVoxelCopy[] Regions;

        public VectorI3 MarchingRegionBegin { get { return DataPaddBefore; } }
        /// <summary>
        /// Cubes start at 0 and stop one short of Size on each axis. This way the last cube still
        /// finds its +1 corners inside the padding layer.
        /// </summary>
        public VectorI3 MarchingRegionEnd { get { return MarchingRegionBegin + VoxelsPerChunk; } }

        /// <summary>
        /// Index strides for the z-fastest layout: +1 steps z, +Size.z steps y and +Size.z*Size.y
        /// steps x. For a 16×16×16 chunk, Size is 17 on each axis, so the strides are 1, 17 and
        /// 289.
        /// </summary>
        public int OffsetForward { get { return 1; } }
        public int OffsetUp { get { return Size.z; } }
        public int OffsetRight { get { return Size.z * Size.y; } }

        static Shared _chachedShared;
        public void EnsureArraySizes(VectorI3 voxelsPerChunk, int nMaxSubmeshes)
        {
            // Reallocates only on first use or when the chunk dimensions change. Otherwise the
            // arrays are reused, and the caller clears whatever it needs.
            if (Volumes == null || VoxelsPerChunk != voxelsPerChunk)
            {
                VoxelsPerChunk = voxelsPerChunk;
                Size = VoxelsPerChunk + DataPaddAfter + DataPaddBefore;
                int nVoxels = Size.size;

                SubmeshClasses = new byte[nVoxels];
                PaletteVTypes = new byte[nVoxels];
                States = new byte[nVoxels];
                VTypes = new byte[nVoxels];
                Volumes = new float[nVoxels];

                // The shared positions and regions are rebuilt only when the cached size differs.
                if (_chachedShared == null || _chachedShared.Size != Size)
                    _chachedShared = new Shared(this);

                Positions = _chachedShared.Positions;
                Regions = _chachedShared.Regions;
            }

            // ActiveSubMesh is sized separately because the palette's material count can change
            // while the chunk size stays the same.
            if (ActiveSubMesh == null || nMaxSubmeshes != this.nMaxSubmeshes)
            {
                this.nMaxSubmeshes = nMaxSubmeshes;
                ActiveSubMesh = new bool[nMaxSubmeshes];
            }
        }
    }

    /// <summary>
    /// Bit set in States for a full sample. GetTerrainTriangles reads only this bit.
    /// </summary>
    private const byte kStateBitFull = 1;
    private const byte kStateBitSkip = 4;

    /**
	 * Generate loaded marching cubes mesh for the given chunk
	 */
    public static void GenerateTerrainMesh(TaskThread thread, TerrainBlock block, TerrainChunk chunk, VoxelPalette palette, TempMeshData tempData, MeshData outData)
    {
        // Null means there is nothing to build: the qualifying region had no data, or every sample
        // is empty, or every sample is full.
        var input = PrepareTerrainMarchingInput(thread, block, chunk, palette);
        if (input == null)
            return;

        GenerateTerrainTriangles(chunk, input, palette, tempData);

        int count = tempData.Triangles.Vertices.Count;

        if (count > 0)
        {
            tempData.Normals.AddUninitialized(count);
            var normalArray = tempData.Normals.Data;

            var vertexArray = tempData.Triangles.Vertices.Data;

            // Flat shading: all three vertices of a triangle get the same face normal, taken from
            // the cross product of two of its edges. A degenerate triangle gets a zero normal,
            // because Vector3.normalized returns zero for tiny vectors.
            for (int i = 0; i < count; i += 3)
            {
                var v1 = vertexArray[i];
                var v2 = vertexArray[i + 1];
                var v3 = vertexArray[i + 2];
                var normal = Vector3.Cross(v2 - v1, v3 - v1).normalized;
                normalArray[i] = normal;
                normalArray[i + 1] = normal;
                normalArray[i + 2] = normal;
            }

            // Move vertices to mesh
            ListUtility.ReleaseDataToList(ref tempData.Triangles.Vertices, ref tempData.Vertices);
            // The whole vertex list becomes a single index list appended to TempIndices, and the
            // triangle buffers are then cleared for the next chunk.
            tempData.TempIndices.Add(ListUtility.ReleaseDataToList(ref tempData.Triangles.Indices));
            tempData.Triangles.Clear();
        }

        // Attempt to resolve issues created by marching cubes if asked for.
        palette.PostProcessor.PostProcessMesh(thread, chunk, tempData);

        outData.Vertices = ListUtility.ReleaseDataToList(ref tempData.Vertices);
        outData.Materials = PoolManager.UPool.GetMaterials(tempData.TempMaterials);
        // The Indices array is sized by the number of materials added, and slot 0 receives the
        // first entry of TempIndices.
        outData.Indices = PoolManager.UPool.GetIndicesArray(tempData.TempMaterials.Count);
        outData.Indices[0] = tempData.TempIndices[0];
        outData.Normals = ListUtility.ReleaseDataToList(ref tempData.Normals);
        outData.Colors = ListUtility.ReleaseDataToList(ref tempData.Colors);
    }

    /// <summary>
    /// Collects the packed refs of chunks whose meshes must be rebuilt after a flush. Each edited
    /// chunk is always added. For each axis where BoundsMin is 0, that axis gets a 0 in the triple
    /// passed to GetAdjacentChunkRef, and every combination of such axes is queried. Example:
    /// BoundsMin (0,5,0) also adds the triples (0,1,1), (1,1,0) and (0,1,0).
    /// </summary>
    public static void GetDirtyChunks(FlushInfo flush, VectorI3 voxelsPerChunk, System.Collections.Generic.IntSet outChunkRefs)
    {
        for (int i = 0; i < flush.Count; i++)
        {
            var chunk = flush.PerChunk[i].Chunk;
            var bounds = flush.PerChunk[i].BoundsMin;

            outChunkRefs.Add(chunk.Ref.Packed);

            TerrainChunkRef otherChunkRef = default(TerrainChunkRef);

            if (bounds.x < InputData.PaddAfterXYZ) if (chunk.GetAdjacentChunkRef(0, 1, 1, ref otherChunkRef))
                    outChunkRefs.Add(otherChunkRef.Packed);

            if (bounds.y < InputData.PaddAfterXYZ) if (chunk.GetAdjacentChunkRef(1, 0, 1, ref otherChunkRef))
                    outChunkRefs.Add(otherChunkRef.Packed);

            if (bounds.z < InputData.PaddAfterXYZ) if (chunk.GetAdjacentChunkRef(1, 1, 0, ref otherChunkRef))
                    outChunkRefs.Add(otherChunkRef.Packed);

            if (bounds.x < InputData.PaddAfterXYZ && bounds.y < InputData.PaddAfterXYZ) if (chunk.GetAdjacentChunkRef(0, 0, 1, ref otherChunkRef))
                    outChunkRefs.Add(otherChunkRef.Packed);

            if (bounds.x < InputData.PaddAfterXYZ && bounds.z < InputData.PaddAfterXYZ) if (chunk.GetAdjacentChunkRef(0, 1, 0, ref otherChunkRef))
                    outChunkRefs.Add(otherChunkRef.Packed);

            if (bounds.y < InputData.PaddAfterXYZ && bounds.z < InputData.PaddAfterXYZ) if (chunk.GetAdjacentChunkRef(1, 0, 0, ref otherChunkRef))
                    outChunkRefs.Add(otherChunkRef.Packed);

            if (bounds.x < InputData.PaddAfterXYZ && bounds.y < InputData.PaddAfterXYZ && bounds.z < InputData.PaddAfterXYZ) if (chunk.GetAdjacentChunkRef(0, 0, 0, ref otherChunkRef))
                    outChunkRefs.Add(otherChunkRef.Packed);
        }
    }

    /// <summary>
    /// Returns true only when the +x, +z and +x+z blocks exist and the block above has the same
    /// three neighbors. These are the seven offsets that AddImplicitlyLoadedBlocks requests.
    /// </summary>
    public static bool IsReadyToBuildTerrain(TerrainBlock block)
    {
        if (block.RightBlock == null || block.ForwardBlock == null || block.RightForwardBlock == null)
        {
            return false;
        }
        block = block.TopBlock;
        if (block == null || block.RightBlock == null || block.ForwardBlock == null || block.RightForwardBlock == null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// For each block marked Build, requests its seven neighbors at +x, +y, +z and their
    /// combinations at Load level. Blocks that are only marked Load add nothing.
    /// </summary>
    public static void AddImplicitlyLoadedBlocks(LongMap<BlockLoadLevel> explicitlyLoaded, LongMap<BlockLoadLevel> outAllAndImplicit)
    {
        foreach (var kvp in explicitlyLoaded)
        {
            if (kvp.Value == BlockLoadLevel.Build)
            {
                var coord = BlockCoordinatePacker.Unpack(kvp.Key);
                AddNeighborToLoad(coord + new VectorI3(1, 0, 0), outAllAndImplicit);
                AddNeighborToLoad(coord + new VectorI3(0, 0, 1), outAllAndImplicit);
                AddNeighborToLoad(coord + new VectorI3(1, 0, 1), outAllAndImplicit);

                AddNeighborToLoad(coord + new VectorI3(0, 1, 0), outAllAndImplicit);
                AddNeighborToLoad(coord + new VectorI3(1, 1, 0), outAllAndImplicit);
                AddNeighborToLoad(coord + new VectorI3(0, 1, 1), outAllAndImplicit);
                AddNeighborToLoad(coord + new VectorI3(1, 1, 1), outAllAndImplicit);
            }
        }
    }

    private static void AddNeighborToLoad(VectorI3 coordinate, LongMap<BlockLoadLevel> outAllLoaded)
    {
        long key = BlockCoordinatePacker.Pack(coordinate);
        // A negative result means a new entry was created, stored at the complement of the index.
        // Only new entries get Load, so a neighbor that is already present keeps its level and a
        // Build entry is never lowered.
        var idx = outAllLoaded.FindOrCreateDefaultBitFlipNew(key);
        if (idx < 0)
            outAllLoaded.Entries[~idx].Value = BlockLoadLevel.Load;
    }

    private static InputData PrepareTerrainMarchingInput(TaskThread thread, TerrainBlock block, TerrainChunk chunk, VoxelPalette palette)
    {
        var input = thread.GetThreadLocal(TlsKeyInputData) as InputData;
        if (input == null)
            thread.SetThreadLocal(TlsKeyInputData, input = new InputData());
        input.EnsureArraySizes(block.Information.VoxelsPerChunk, palette.SubmeshClassToMaterial.Length);

        bool hasData = false;
        var voxelTypes = input.VTypes;
        var voxelVolumes = input.Volumes;
        var voxelStates = input.States;
        // All three arrays are cleared because regions whose chunk is invalid or has no data are
        // skipped. Their cells must then read as empty type 0, not as values from the previous
        // chunk.
        Array.Clear(voxelStates, 0, voxelStates.Length);
        Array.Clear(voxelTypes, 0, voxelTypes.Length);
        Array.Clear(voxelVolumes, 0, voxelVolumes.Length);

        for (int i = 0; i < input.Regions.Length; i++)
        {
            var region = input.Regions[i];
            var underChunk = chunk[region.ChunkOffset.x, region.ChunkOffset.y, region.ChunkOffset.z];
            if (!underChunk.IsValid)
                continue;

            var data = underChunk.Block.Voxels.GetChunkData(underChunk.ChunkId);
            if (data == null)
                continue;

            // Only a region whose three chunk offsets are all above zero can set hasData. Data
            // found only in other regions still leads to a null result.
            hasData |= region.ChunkOffset.x > 0 && region.ChunkOffset.y > 0 && region.ChunkOffset.z > 0;

            for (int idX = 0; idX < region.Size.x; idX++)
            {
                for (int idY = 0; idY < region.Size.y; idY++)
                {
                    // Rows are contiguous in z in both the source and the destination, so only the
                    // start of each row is computed and both indices then step by one.
                    int idZ = 0;

                    int srcId = TerrainDatas.CoordToAddress(region.ChunkBegin.x + idX, region.ChunkBegin.y + idY, region.ChunkBegin.z + idZ, input.VoxelsPerChunk);
                    int dstId = TerrainDatas.CoordToAddress(region.DataBegin.x + idX, region.DataBegin.y + idY, region.DataBegin.z + idZ, input.Size);

                    for (; idZ < region.Size.z; idZ++)
                    {
                        // The byte volume is scaled by 2/255, so 255 becomes 2.0 and the 0.5
                        // isolevel falls near byte 64 (64 × 2/255 ≈ 0.502).
                        voxelVolumes[dstId] = data[srcId].Volume * (2f / 255f);
                        voxelTypes[dstId] = data[srcId].Type;
                        dstId++;
                        srcId++;
                    }
                }
            }
        }

        if (!hasData)
            return null;

        byte[] submeshClasses = input.SubmeshClasses;
        int[] voxelTypePalette = palette.VTypeToSubmeshClass;
        VoxelTypes[] internalTypes = palette.VTypeToVoxelType;
        Array.Clear(submeshClasses, 0, submeshClasses.Length);
        VoxelTypes vType;
        byte voxelType;
        uint nActiveSubMeshes = 0;
        int nActiveSubMeshCount;

        int nActiveCubes = 0;

        var information = input.Size;

        for (int x = 0; x < information.x; x++)
        {
            for (int y = 0; y < information.y; y++)
            {
                int z = 0;
                int id = TerrainDatas.CoordToAddress(x, y, z, information);

                for (; z < information.z; z++)
                {
                    voxelType = voxelTypes[id];
                    vType = internalTypes[voxelType];
                    // Fluid samples are turned into empty air before classification. They produce
                    // no surface and count as type 0 when classes are assigned.
                    if (vType == VoxelTypes.FLUID)
                    {
                        voxelVolumes[id] = 0;
                        voxelType = 0;
                        voxelTypes[id] = 0;
                    }

                    nActiveSubMeshCount = voxelTypePalette[voxelType];
                    submeshClasses[id] = (byte)nActiveSubMeshCount;

                    // Type 0 is treated as empty whatever its volume. Each full sample sets its
                    // submesh class bit in a 32-bit mask.
                    if (voxelType != 0 && voxelVolumes[id] >= isolevel)
                    {
                        voxelStates[id] |= kStateBitFull;

                        nActiveSubMeshes |= (uint)(1 << submeshClasses[id]);
                        nActiveCubes++;
                    }

                    id++;
                }
            }
        }

        // An all-empty or all-full grid has no surface crossing. For example, a 16×16×16 chunk has
        // 4913 padded samples, and 4913 full ones return null.
        if (nActiveCubes == 0 || nActiveCubes == information.size)
        {
            // empty or full block
            return null;
        }

        // Expands the bit mask into one flag per submesh class, for GenerateTerrainTriangles to
        // test.
        for (int i = 0; i < input.ActiveSubMesh.Length; i++)
            input.ActiveSubMesh[i] = (nActiveSubMeshes & (1 << i)) != 0;

        var palTypes = input.PaletteVTypes;
        int chunkUp = input.OffsetUp;
        int chunkRight = input.OffsetRight;
        int chunkFwrd = input.OffsetForward;

        Array.Clear(palTypes, 0, palTypes.Length);
        var begin = input.MarchingRegionBegin;
        var end = input.MarchingRegionEnd;
        for (int x = begin.x; x < end.x; x++)
            for (int y = begin.y; y < end.y; y++)
            {
                int z = begin.z;
                int id = TerrainDatas.CoordToAddress(x, y, z, input.Size);
                for (; z < end.z; z++)
                {
                    voxelType = voxelTypes[id];
                    // An empty corner takes the first non-zero type among the cube's other seven
                    // corners, tried in the order +z, +x, +x+z, +y, +y+z, +x+y, +x+y+z. If all
                    // seven are empty it stays 0. The result labels the cube whose minimum corner
                    // is id.
                    if (voxelType == 0)
                    {
                        if ((voxelType = voxelTypes[id + chunkFwrd]) != 0) { }
                        else if ((voxelType = voxelTypes[id + chunkRight]) != 0) { }
                        else if ((voxelType = voxelTypes[id + chunkRight + chunkFwrd]) != 0) { }
                        else if ((voxelType = voxelTypes[id + chunkUp]) != 0) { }
                        else if ((voxelType = voxelTypes[id + chunkUp + chunkFwrd]) != 0) { }
                        else if ((voxelType = voxelTypes[id + chunkUp + chunkRight]) != 0) { }
                        else if ((voxelType = voxelTypes[id + chunkUp + chunkRight + chunkFwrd]) != 0) { }
                    }
                    palTypes[id] = voxelType;

                    id++;
                }
            }

        return input;
    }

    /** Generate vertices/triangles for marching cubes terrain */
    private static void GenerateTerrainTriangles(TerrainChunk chunk, InputData input, VoxelPalette voxelInfo, TempMeshData outData)
    {
        outData.Triangles.Vertices.ReserveUpTo(2048);
        int indexBegin;

        var voxelScale = chunk.Block.Information.Scale;

        // Runs one pass per active submesh class. Each pass adds that class's material and then
        // walks every cube in the marching region.
        for (int i = 0; i < input.nMaxSubmeshes; i++)
        {
            if (!input.ActiveSubMesh[i])
                continue;

            outData.TempMaterials.Add(voxelInfo.SubmeshClassToMaterial[i]);

            var begin = input.MarchingRegionBegin;
            var end = input.MarchingRegionEnd;
            var size = input.Size;
            for (int x = begin.x; x < end.x; x++)
                for (int y = begin.y; y < end.y; y++)
                {
                    int z = begin.z;
                    int id = TerrainDatas.CoordToAddress(x, y, z, size);
                    for (; z < end.z; z++)
                    {
                        indexBegin = outData.Triangles.Vertices.Count;

                        // A VoxelTriangleSet is recorded only for cubes that emitted triangles.
                        // Its coordinates are relative to the start of the marching region,
                        // FirstTriangleIndexOffset is the vertex count before the call, and
                        // TriangleCount receives the number of vertices added, three per triangle.
                        if (GetTerrainTriangles(id, input, voxelScale, ref outData.Triangles.Vertices))
                        {
                            var set = new VoxelTriangleSet();
                            set.VoxelCoordinates = new LocalVoxelCoords(x - begin.x, y - begin.y, z - begin.z);
                            set.FirstTriangleIndexOffset = (short)indexBegin;
                            set.PaletteVoxelType = input.PaletteVTypes[id];
                            set.TriangleCount = (byte)(outData.Triangles.Vertices.Count - indexBegin);
                            outData.VoxelTriangles.Add(set);
                        }

                        id++;
                    }
                }
        }

        // Vertices are never shared between triangles, so the index buffer is simply 0, 1, 2 and
        // so on up to the vertex count.
        outData.TriangleIndex = outData.Triangles.Vertices.Count;

        outData.Triangles.Indices.Clear();
        outData.Triangles.Indices.AddUninitialized(outData.TriangleIndex);
        var indices = outData.Triangles.Indices.Data;
        for (int i = 0, n = outData.TriangleIndex; i < n; i++)
        {
            indices[i] = i;
        }
    }

    /// <summary>
    /// Emits the triangles for the cube whose minimum corner is id, or returns false when all eight
    /// corners agree. States gives the case index; Volumes and Positions give the interpolated edge
    /// points, which are then multiplied by the block scale.
    /// </summary>
    private static bool GetTerrainTriangles(int id, InputData input, float scale, ref SList<Vector3> outVertices)
    {
        int idX = id + input.OffsetRight;
        int idY = id + input.OffsetUp;
        int idZ = id + input.OffsetForward;

        int idYX = id + input.OffsetUp + input.OffsetRight;
        int idZY = id + input.OffsetForward + input.OffsetRight;
        int idZX = id + input.OffsetForward + input.OffsetUp;
        int idZXY = id + input.OffsetForward + input.OffsetUp + input.OffsetRight;

        var States = input.States;
        // Packs the eight full bits into the case index, one bit per corner named beside it. For
        // example, bit 1 is +x and bit 7 is +y+z.
        int bits = 0xFF & (
            (States[id] & kStateBitFull) |
            ((States[idX] & kStateBitFull) << 1) |
            ((States[idYX] & kStateBitFull) << 2) |
            ((States[idY] & kStateBitFull) << 3) |
            ((States[idZ] & kStateBitFull) << 4) |
            ((States[idZY] & kStateBitFull) << 5) |
            ((States[idZXY] & kStateBitFull) << 6) |
            ((States[idZX] & kStateBitFull) << 7)
        );

        // Sign-extends corner 0's full bit. A 1 shifted to 128 and cast to sbyte becomes -128;
        // shifting it right gives -1, and masking gives 255. A 0 stays 0. The XOR is zero only
        // when bits is 0 or 255, that is when all corners agree.
        if (((bits ^ (0xFF & (sbyte)((States[id] & kStateBitFull) << 7) >> 7))) == 0)
            return false;

        float a = .0f, b = .0f, c = .0f, d = .0f, e = .0f, f = .0f, g = .0f, h = .0f;
        var Volumes = input.Volumes;
        {
            a = Volumes[id];
            b = Volumes[idX];
            f = Volumes[idYX];
            d = Volumes[idY];
            c = Volumes[idZ];
            g = Volumes[idZY];
            h = Volumes[idZXY];
            e = Volumes[idZX];
        }
        var Positions = input.Positions;
        var v0 = Positions[id];
        var v10 = Positions[idX];
        var v90 = Positions[idYX];
        var v3 = Positions[idY];
        var v40 = Positions[idZ];
        var v5 = Positions[idZY];
        var v7 = Positions[idZXY];
        var v60 = Positions[idZX];

        var _vertices = input.TempVertices;

        // Cases with bit 7 set are looked up through their complement, so EdgeTableFast is read
        // only below index 128. For example, bits 0xC1 uses 0x3E, which crosses the same edges.
        int cc = (bits & 0x80) != 0 ? (~bits & 0xFF) : (bits);

        int edge = MarchingCubesTables.EdgeTableFast[cc];
        // Each flagged edge gets its crossing by linear interpolation between its two corners.
        // With a = 0.2 and b = 1.0, t = (0.5 − 0.2) / 0.8 = 0.375 along v0→v10.
        if ((edge & 1) > 0)
            _vertices[0] = Vector3.Lerp(v0, v10, (isolevel - a) / (b - a)) * scale;
        if ((edge & 2) > 0)
            _vertices[1] = Vector3.Lerp(v10, v90, (isolevel - b) / (f - b)) * scale;
        if ((edge & 4) > 0)
            _vertices[2] = Vector3.Lerp(v90, v3, (isolevel - f) / (d - f)) * scale;
        if ((edge & 8) > 0)
            _vertices[3] = Vector3.Lerp(v3, v0, (isolevel - d) / (a - d)) * scale;
        if ((edge & 16) > 0)
            _vertices[4] = Vector3.Lerp(v40, v5, (isolevel - c) / (g - c)) * scale;
        if ((edge & 32) > 0)
            _vertices[5] = Vector3.Lerp(v5, v7, (isolevel - g) / (h - g)) * scale;
        if ((edge & 64) > 0)
            _vertices[6] = Vector3.Lerp(v7, v60, (isolevel - h) / (e - h)) * scale;
        if ((edge & 128) > 0)
            _vertices[7] = Vector3.Lerp(v60, v40, (isolevel - e) / (c - e)) * scale;
        if ((edge & 256) > 0)
            _vertices[8] = Vector3.Lerp(v0, v40, (isolevel - a) / (c - a)) * scale;
        if ((edge & 512) > 0)
            _vertices[9] = Vector3.Lerp(v10, v5, (isolevel - b) / (g - b)) * scale;
        if ((edge & 1024) > 0)
            _vertices[10] = Vector3.Lerp(v90, v7, (isolevel - f) / (h - f)) * scale;
        if ((edge & 2048) > 0)
            _vertices[11] = Vector3.Lerp(v3, v60, (isolevel - d) / (e - d)) * scale;

        // TriTableFast has six slots per case and is indexed by the uncomplemented bits. Each slot
        // packs three 4-bit edge indices, and a negative value ends the list.
        int j = bits * 6;
        for (; ; )
        {
            int val = MarchingCubesTables.TriTableFast[j];

            if (val < 0)
                break;

            int vA = (val >> 0) & 0xF;
            int vB = (val >> 4) & 0xF;
            int vC = (val >> 8) & 0xF;

            outVertices.ReserveExtra(3); // avoids range checks
            // Vertices are appended as A, C, B, which reverses the order packed in the table. This
            // sets the winding, and with it the direction of the flat normals computed in
            // GenerateTerrainMesh.
            outVertices.AddSafe(_vertices[vA]);
            outVertices.AddSafe(_vertices[vC]);
            outVertices.AddSafe(_vertices[vB]);
            j++;
        }

        return true;
    }
}
