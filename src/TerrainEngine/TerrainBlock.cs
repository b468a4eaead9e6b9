using System.Threading;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// A loaded block of the world: its voxels (a TerrainDatas), its place, its GameObject once
    /// built, and links to the 26 blocks around it (indexed [dx+1,dy+1,dz+1], the centre is the
    /// block itself). The voxel accessors take block-local coordinates; unless safe is true,
    /// coordinates past the edges are read from the neighbouring block.
    /// </summary>
    public sealed class TerrainBlock
    {
        public readonly WorldEngine Parent;
        public TerrainDatas Voxels;
        public GameObject Object;
        public VectorI3 Coordinates;
        public ushort UID;

        readonly TerrainBlock[] _around = new TerrainBlock[27];
        int _retainCount;

        public TerrainBlock(WorldEngine parent)
        {
            Parent = parent;
        }

        public void Init(TerrainDatas data, VectorI3 coordinates, ushort uid)
        {
            Voxels = data;
            Coordinates = coordinates;
            UID = uid;
            _retainCount = 0;
        }

        public TerrainInformation Information
        {
            get { return Parent.Informations; }
        }

        public TerrainBlock this[int x, int y, int z]
        {
            get { return _around[x * 9 + y * 3 + z]; }
            set { _around[x * 9 + y * 3 + z] = value; }
        }

        public TerrainBlock LeftBlock { get { return this[0, 1, 1]; } }
        public TerrainBlock RightBlock { get { return this[2, 1, 1]; } }
        public TerrainBlock BottomBlock { get { return this[1, 0, 1]; } }
        public TerrainBlock TopBlock { get { return this[1, 2, 1]; } }
        public TerrainBlock BackwardBlock { get { return this[1, 1, 0]; } }
        public TerrainBlock ForwardBlock { get { return this[1, 1, 2]; } }
        public TerrainBlock RightForwardBlock { get { return this[2, 1, 2]; } }

        /// <summary>
        /// A block has its script once it is built and owns a GameObject.
        /// </summary>
        public bool HasScript
        {
            get { return Object != null; }
        }

        ////////////////////
        // retain
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Tasks that read this block hold it; a held block is not unloaded.
        /// </summary>
        public void Retain(object owner)
        {
            Interlocked.Increment(ref _retainCount);
        }

        public void Release(object owner)
        {
            Interlocked.Decrement(ref _retainCount);
        }

        public bool CanUnload
        {
            get { return Thread.VolatileRead(ref _retainCount) <= 0; }
        }

        ////////////////////
        // positions
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        public Vector3 WorldPosition
        {
            get { return Information.GetBlockWorldPosition(Coordinates); }
        }

        public Vector3 CenterPosition
        {
            get { return WorldPosition + Vector3.one * (TerrainInformation.kBlockSize * 0.5f); }
        }

        public Bounds WorldBounds
        {
            get { return new Bounds(CenterPosition, Vector3.one * TerrainInformation.kBlockSize); }
        }

        public VectorI3 WorldVoxel
        {
            get { return new VectorI3(Coordinates.x * TerrainInformation.kVoxelsPerBlock, Coordinates.y * TerrainInformation.kVoxelsPerBlock, Coordinates.z * TerrainInformation.kVoxelsPerBlock); }
        }

        public VectorI3 GetWorldVoxel()
        {
            return WorldVoxel;
        }

        public VectorI3 GetWorldVoxel(VectorI3 local)
        {
            VectorI3 origin = WorldVoxel;
            return new VectorI3(origin.x + local.x, origin.y + local.y, origin.z + local.z);
        }

        public int GetWorldVoxelX(int x)
        {
            return Coordinates.x * TerrainInformation.kVoxelsPerBlock + x;
        }

        public int GetWorldVoxelZ(int z)
        {
            return Coordinates.z * TerrainInformation.kVoxelsPerBlock + z;
        }

        /// <summary>
        /// The voxel of the position relative to this block; outside the block when the position is.
        /// </summary>
        public VectorI3 GetVoxelFromWorldPosition(Vector3 position)
        {
            Vector3 local = position - WorldPosition;
            return new VectorI3(Mathf.FloorToInt(local.x / TerrainInformation.kVoxelSize), Mathf.FloorToInt(local.y / TerrainInformation.kVoxelSize), Mathf.FloorToInt(local.z / TerrainInformation.kVoxelSize));
        }

        ////////////////////
        // neighbours
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Returns the block that holds the voxel and moves the coordinates into it; null when
        /// that block is not loaded.
        /// </summary>
        public TerrainBlock GetAroundBlock(ref int x, ref int y, ref int z)
        {
            TerrainBlock block = this;
            int size = TerrainInformation.kVoxelsPerBlock;
            while (block != null && (x < 0 || y < 0 || z < 0 || x >= size || y >= size || z >= size))
            {
                int dx = x < 0 ? -1 : (x >= size ? 1 : 0);
                int dy = y < 0 ? -1 : (y >= size ? 1 : 0);
                int dz = z < 0 ? -1 : (z >= size ? 1 : 0);
                block = block[dx + 1, dy + 1, dz + 1];
                x -= dx * size;
                y -= dy * size;
                z -= dz * size;
            }
            return block;
        }

        public int GetChunkIdFromVoxel(int x, int y, int z)
        {
            return TerrainInformation.ChunkIdFromBlockLocalVoxel(x, y, z);
        }

        public TerrainChunk GetSafeChunkFromVoxel(int x, int y, int z)
        {
            TerrainBlock block = GetAroundBlock(ref x, ref y, ref z);
            if (block == null)
            {
                return new TerrainChunk();
            }
            return new TerrainChunk(block, TerrainInformation.ChunkIdFromBlockLocalVoxel(x, y, z));
        }

        /// <summary>
        /// A chunk around the given chunk of this block, indexed as the blocks around a block:
        /// [1,1,1] is the chunk itself, 0 and 2 the chunks before and after it on an axis.
        /// </summary>
        public TerrainChunk GetAdjacentChunk(ushort chunkId, int x, int y, int z)
        {
            VectorI3 local = new TerrainChunk(this, chunkId).Local;
            int vx = (local.x + x - 1) * TerrainInformation.kVoxelsPerChunk;
            int vy = (local.y + y - 1) * TerrainInformation.kVoxelsPerChunk;
            int vz = (local.z + z - 1) * TerrainInformation.kVoxelsPerChunk;
            return GetSafeChunkFromVoxel(vx, vy, vz);
        }

        public bool GetAdjacentChunkRef(ushort chunkId, int x, int y, int z, ref TerrainChunkRef chunkRef)
        {
            TerrainChunk chunk = GetAdjacentChunk(chunkId, x, y, z);
            if (!chunk.IsValid)
            {
                return false;
            }
            chunkRef = chunk.Ref;
            return true;
        }

        ////////////////////
        // voxels
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        public byte GetByte(int x, int y, int z, bool safe = false)
        {
            TerrainBlock block = safe ? this : GetAroundBlock(ref x, ref y, ref z);
            return block == null ? (byte)0 : block.Voxels.GetByte(x, y, z);
        }

        public float GetFloat(int x, int y, int z, bool safe = false)
        {
            TerrainBlock block = safe ? this : GetAroundBlock(ref x, ref y, ref z);
            return block == null ? 0f : block.Voxels.GetFloat(x, y, z);
        }

        /// <summary>
        /// False when the voxel's block is not loaded; type and volume are then 0.
        /// </summary>
        public bool GetByteAndFloat(int x, int y, int z, ref byte type, ref float volume, bool safe = false)
        {
            TerrainBlock block = safe ? this : GetAroundBlock(ref x, ref y, ref z);
            if (block == null)
            {
                type = 0;
                volume = 0f;
                return false;
            }
            block.Voxels.GetByteAndFloat(x, y, z, ref type, ref volume);
            return true;
        }

        public bool HasVolume(int x, int y, int z, float minVolume)
        {
            TerrainBlock block = GetAroundBlock(ref x, ref y, ref z);
            return block != null && block.Voxels.HasVolume(x, y, z, minVolume);
        }

        public bool HasVolume(int x, int y, int z, float minVolume, VoxelTypes typeToIgnore)
        {
            byte type = 0;
            float volume = 0f;
            return GetByteAndFloat(x, y, z, ref type, ref volume) && type != 0 && volume >= minVolume && Parent.Palette.GetType(type) != typeToIgnore;
        }

        public bool HasFluid(int x, int y, int z, float minVolume)
        {
            byte type = 0;
            float volume = 0f;
            return GetByteAndFloat(x, y, z, ref type, ref volume) && type != 0 && volume >= minVolume && Parent.Palette.GetType(type) == VoxelTypes.FLUID;
        }

        ////////////////////
        // user data, kept with the voxels
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        public T GetUserData<T>(object key)
        {
            return Voxels.GetUserData<T>(key);
        }

        public T SetUserData<T>(object key, T value)
        {
            Voxels.SetUserData(key, value);
            return value;
        }
    }
}
