using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// The geometry of the world: a block holds 8x8x8 chunks of 16x16x16 voxels, a voxel spans
    /// 0.75 units, so a chunk spans 12 units and a block 96. Chunk ids pack the chunk coordinate
    /// x*64 + y*8 + z and voxel ids the chunk-local coordinate x*256 + y*16 + z, the layout of
    /// TerrainDatas and TerrainChunk.
    /// </summary>
    public sealed class TerrainInformation
    {
        public const int kVoxelsPerChunk = 16;
        public const int kChunksPerBlock = 8;
        public const int kVoxelsPerBlock = kVoxelsPerChunk * kChunksPerBlock;
        public const float kVoxelSize = 0.75f;
        public const float kChunkSize = kVoxelSize * kVoxelsPerChunk;
        public const float kBlockSize = kVoxelSize * kVoxelsPerBlock;

        public static readonly TerrainInformation Instance = new TerrainInformation();

        public int VoxelCountX { get { return kVoxelsPerBlock; } }
        public int VoxelCountY { get { return kVoxelsPerBlock; } }
        public int VoxelCountZ { get { return kVoxelsPerBlock; } }

        public int VoxelPerChunkX { get { return kVoxelsPerChunk; } }
        public int VoxelPerChunkY { get { return kVoxelsPerChunk; } }
        public int VoxelPerChunkZ { get { return kVoxelsPerChunk; } }

        public int ChunkCountX { get { return kChunksPerBlock; } }
        public int ChunkCountY { get { return kChunksPerBlock; } }
        public int ChunkCountZ { get { return kChunksPerBlock; } }
        public int ChunkCount { get { return kChunksPerBlock * kChunksPerBlock * kChunksPerBlock; } }

        public VectorI3 VoxelsPerChunk { get { return new VectorI3(kVoxelsPerChunk, kVoxelsPerChunk, kVoxelsPerChunk); } }
        public VectorI3 ChunksPerBlock { get { return new VectorI3(kChunksPerBlock, kChunksPerBlock, kChunksPerBlock); } }

        public float Scale { get { return kVoxelSize; } }
        public float VoxelSizeX { get { return kVoxelSize; } }
        public float VoxelSizeY { get { return kVoxelSize; } }
        public float VoxelSizeZ { get { return kVoxelSize; } }
        public float ChunkSizeX { get { return kChunkSize; } }
        public float ChunkSizeY { get { return kChunkSize; } }
        public float ChunkSizeZ { get { return kChunkSize; } }
        public float BlockSizeX { get { return kBlockSize; } }
        public float BlockSizeY { get { return kBlockSize; } }
        public float BlockSizeZ { get { return kBlockSize; } }

        ////////////////////
        // chunk and voxel ids inside a block
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        public static int ChunkIdFromChunkCoord(int x, int y, int z)
        {
            return (x * kChunksPerBlock + y) * kChunksPerBlock + z;
        }

        public static VectorI3 ChunkCoordFromVoxelCoord(int x, int y, int z)
        {
            return new VectorI3(x / kVoxelsPerChunk, y / kVoxelsPerChunk, z / kVoxelsPerChunk);
        }

        public static int ChunkIdFromBlockLocalVoxel(int x, int y, int z)
        {
            return ChunkIdFromChunkCoord(x / kVoxelsPerChunk, y / kVoxelsPerChunk, z / kVoxelsPerChunk);
        }

        public static VectorI3 ChunkLocalFromBlockLocalVoxel(int x, int y, int z)
        {
            return new VectorI3(x % kVoxelsPerChunk, y % kVoxelsPerChunk, z % kVoxelsPerChunk);
        }

        public static int VoxelIdFromChunkLocalCoord(int x, int y, int z)
        {
            return (x * kVoxelsPerChunk + y) * kVoxelsPerChunk + z;
        }

        public static Vector3 ChunkLocalVoxelFromVoxelId(int voxelId)
        {
            return new Vector3(voxelId / (kVoxelsPerChunk * kVoxelsPerChunk), (voxelId / kVoxelsPerChunk) % kVoxelsPerChunk, voxelId % kVoxelsPerChunk);
        }

        /// <summary>
        /// -1 when the voxel lies outside the block.
        /// </summary>
        public int GetSafeChunkIdFromVoxel(int x, int y, int z)
        {
            if (x < 0 || y < 0 || z < 0 || x >= kVoxelsPerBlock || y >= kVoxelsPerBlock || z >= kVoxelsPerBlock)
            {
                return -1;
            }
            return ChunkIdFromBlockLocalVoxel(x, y, z);
        }

        ////////////////////
        // world positions
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        public static VectorI3 GetBlockFromWorldPositionStatic(Vector3 position)
        {
            return new VectorI3(Mathf.FloorToInt(position.x / kBlockSize), Mathf.FloorToInt(position.y / kBlockSize), Mathf.FloorToInt(position.z / kBlockSize));
        }

        /// <summary>
        /// The voxel of the position inside its own block.
        /// </summary>
        public static VectorI3 GetVoxelFromWorldPositionStatic(Vector3 position)
        {
            return new VectorI3(Repeat(Mathf.FloorToInt(position.x / kVoxelSize), kVoxelsPerBlock),
                                Repeat(Mathf.FloorToInt(position.y / kVoxelSize), kVoxelsPerBlock),
                                Repeat(Mathf.FloorToInt(position.z / kVoxelSize), kVoxelsPerBlock));
        }

        public static Vector3 ChunkPositionFromWorldPosition(Vector3 position)
        {
            return new Vector3(Mathf.Floor(position.x / kChunkSize) * kChunkSize, Mathf.Floor(position.y / kChunkSize) * kChunkSize, Mathf.Floor(position.z / kChunkSize) * kChunkSize);
        }

        public static Vector3 BlockPositionFromWorldPosition(Vector3 position)
        {
            return new Vector3(Mathf.Floor(position.x / kBlockSize) * kBlockSize, Mathf.Floor(position.y / kBlockSize) * kBlockSize, Mathf.Floor(position.z / kBlockSize) * kBlockSize);
        }

        public VectorI3 GetBlockFromWorldPosition(Vector3 position)
        {
            return GetBlockFromWorldPositionStatic(position);
        }

        public VectorI3 GetVoxelFromWorldPosition(Vector3 position)
        {
            return GetVoxelFromWorldPositionStatic(position);
        }

        public Vector3 GetBlockWorldPosition(VectorI3 block)
        {
            return new Vector3(block.x * kBlockSize, block.y * kBlockSize, block.z * kBlockSize);
        }

        public Vector3 GetVoxelWorldPosition(VectorI3 block, int x, int y, int z)
        {
            return GetBlockWorldPosition(block) + new Vector3(x * kVoxelSize, y * kVoxelSize, z * kVoxelSize);
        }

        ////////////////////
        // coordinates past the block's edges
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Moves a voxel lying outside the block into the block that holds it and returns that
        /// block's coordinates.
        /// </summary>
        public VectorI3 GetAroundBlock(VectorI3 block, ref VectorI3 voxel)
        {
            return new VectorI3(block.x + Wrap(ref voxel.x, kVoxelsPerBlock), block.y + Wrap(ref voxel.y, kVoxelsPerBlock), block.z + Wrap(ref voxel.z, kVoxelsPerBlock));
        }

        /// <summary>
        /// Same for subvoxels, two per voxel and axis.
        /// </summary>
        public VectorI3 GetAroundBlockFromSubvoxels(VectorI3 block, ref int x, ref int y, ref int z)
        {
            return new VectorI3(block.x + Wrap(ref x, kVoxelsPerBlock * 2), block.y + Wrap(ref y, kVoxelsPerBlock * 2), block.z + Wrap(ref z, kVoxelsPerBlock * 2));
        }

        /// <summary>
        /// Brings value into 0..size-1 and returns how many sizes it was moved by.
        /// </summary>
        public static int Wrap(ref int value, int size)
        {
            int steps = value >= 0 ? value / size : (value + 1) / size - 1;
            value -= steps * size;
            return steps;
        }

        static int Repeat(int value, int size)
        {
            Wrap(ref value, size);
            return value;
        }
    }
}
