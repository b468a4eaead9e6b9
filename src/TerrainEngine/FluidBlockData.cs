/*
 * Keeps fluid voxel arrays per chunk for one terrain block. Each chunk has one slot, filled lazily
 * from a pool shared by arrays of the chunk's voxel count. Callers check HasData before reading a
 * slot, and GetOrAllocateChunkData creates arrays on demand. Clear hands every array back to the
 * pool.
 */
namespace TerrainEngine {
    
    // defining the amount of water stored in a voxel
    // the FluidVoxelData is magnitudes smaller as the native chunk data is
    // so we have to use per chunk arrays
    public struct FluidVoxelData {

        /// <summary>
        /// Evaluates to 255, the largest value a byte Volume can hold.
        /// </summary>
        public const int MaxVolume = (1 << 8) - 1;
        public byte Volume, Direction;

        /// <summary>
        /// Both conversions return the byte unchanged, so fluid volume and terrain volume use the
        /// same scale.
        /// </summary>
        public static byte FluidToVoxelVolume(byte fluidVolume) { return fluidVolume; }
        public static byte VoxelToFluidVolume(byte terrainByte) { return terrainByte; }

        public void Init(byte Volume, byte Direction) {
            this.Volume = Volume;
            this.Direction = Direction;
        }

        public override string ToString() {
            return string.Format("{0}", Volume);
        }
    }
    public abstract class FluidBlockData : ICustomTerrainData
    {
        readonly FluidVoxelData[][] ChunkData;
        readonly FixedSizeArrayPool<FluidVoxelData> _allocator;
        
        protected FluidBlockData(TerrainDatas terrain) : base(terrain) {
            var numChunks = Information.ChunksPerBlock.size;
            ChunkData = new FluidVoxelData[numChunks][];
            // The pool is fetched by array length, so blocks with the same voxels per chunk share
            // one allocator.
            _allocator = FixedSizeArrayPool<FluidVoxelData>.GetShared(Information.VoxelsPerChunk.size);
        }

        public FluidVoxelData[] GetOrAllocateChunkData(int chunkId) {
            // The array is allocated on first use and stored in the slot, so later calls return
            // that same array.
            return ChunkData[chunkId] ?? (ChunkData[chunkId] = _allocator.Allocate());
        }

        public bool HasData(int chunkId) {
            return ChunkData[chunkId] != null;
        }
        /// <summary>
        /// Passing null empties the slot, so HasData then returns false for that chunk.
        /// </summary>
        public void SetData(int chunkId, FluidVoxelData[] data) {
            ChunkData[chunkId] = data;
        }
        public FluidVoxelData[] GetChunkData(int chunkId) {
            return ChunkData[chunkId];
        }
        public FixedSizeArrayPool<FluidVoxelData> GetAllocator() {
            return _allocator;
        }

        public override void Clear() {
            // Each non-null array goes back to the pool through ClearAndFree and its slot is set
            // to null. HasData then returns false, and a later GetOrAllocateChunkData takes a new
            // array.
            for (var i = 0; i < ChunkData.Length; ++i) {
                if (ChunkData[i] != null) {
                    _allocator.ClearAndFree(ChunkData[i]);
                    ChunkData[i] = null;
                }
            }
        }
    }
}
