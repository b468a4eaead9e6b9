/*
 * Caches one cave biotope per 16-voxel chunk of each 128-voxel block, in a lock-guarded static
 * dictionary keyed by full block coordinates. Retrieve only finds or creates an empty entry.
 * Filling the array and setting IsGenerated are left to the caller, through _AllocateDataArrays,
 * SetCaveBiotope and the IsGenerated setter.
 */
using System.Collections.Generic;

namespace ylands
{
    public class PersistentCaveBiomeData {
        public int[] CaveBiotopes;
        public readonly VectorI3 Position;

        public const int VoxelsPerBlockX = 128;
        public const int VoxelsPerBlockZ = 128;
		public const int VoxelsPerChunkLog2 = 4;
        public const int VoxelsPerChunk = 1 << VoxelsPerChunkLog2;
        public const int ChunksPerBlock = 8;

        private PersistentCaveBiomeData(VectorI3 position) {
            Position = position;
        }

        /// <summary>
        /// Unlike the surface cache, y is not zeroed, so each vertical block has its own entry.
        /// </summary>
        public static PersistentCaveBiomeData Retrieve(VectorI3 blockCoordinates, TaskThread thread = null) {
            PersistentCaveBiomeData data;
            lock(_lock) {
                if(!_dataCache.TryGetValue(blockCoordinates, out data)) {
                    data = new PersistentCaveBiomeData(blockCoordinates);
                    _dataCache[blockCoordinates] = data;
                }
            }
            return data;
        }

        static Dictionary<VectorI3, PersistentCaveBiomeData> _dataCache = new Dictionary<VectorI3, PersistentCaveBiomeData>();
        private static readonly object _lock = new object();

        /// <summary>
        /// Affects only generated entries. It drops their array and clears the flag so they can be
        /// filled again.
        /// </summary>
        public static void Reset(VectorI3 blockCoordinates) {
            lock(_lock) {
                PersistentCaveBiomeData data;
                if(_dataCache.TryGetValue(blockCoordinates, out data) && data.IsGenerated) {
                    data.Reset();
                }
            }
        }

        public static void ClearCachedData() {
            lock(_lock) {
                _dataCache.Clear();
            }
        }

		public static void InitializeCache() {
            lock(_lock) {
                _dataCache.Clear();
            }
        }

        public bool IsGenerated { get; set; }

        public void _AllocateDataArrays() {
            if(CaveBiotopes == null) {
                // 8 * 8 * 8 = 512 entries, one per 16 x 16 x 16 chunk.
                CaveBiotopes = new int[ChunksPerBlock * ChunksPerBlock * ChunksPerBlock];
            }
        }
        internal int GetCaveBiotopeFast(int voxelX, int voxelY, int voxelZ) {
            // For example, voxel (35, 0, 100) lies in chunk (2, 0, 6), which is index 2 * 64 + 0 *
            // 8 + 6 = 134.
            var cx = voxelX >> VoxelsPerChunkLog2;
            var cy = voxelY >> VoxelsPerChunkLog2;
            var cz = voxelZ >> VoxelsPerChunkLog2;
            return CaveBiotopes[cx * ChunksPerBlock * ChunksPerBlock + cy * ChunksPerBlock + cz];
        }
        public void SetCaveBiotope(int chunkX, int chunkY, int chunkZ, int biotope) {
            CaveBiotopes[chunkX * ChunksPerBlock * ChunksPerBlock + chunkY * ChunksPerBlock + chunkZ] = biotope;
        }

        private void Reset() {
            CaveBiotopes = null;
            IsGenerated = false;
        }
    }
}
