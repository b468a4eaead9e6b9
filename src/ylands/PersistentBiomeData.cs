/*
 * Computes and caches, for each 128 x 128 voxel column block of the surface, a height and a main
 * biotope per voxel. Blocks are looked up in a static dictionary keyed by block x and z, with y
 * forced to 0, and built on demand. Each entry owns a one-shot generator; the entry counts as
 * generated once the generator has succeeded and been dropped. The generator fills heights from
 * the height-map generator, then slopes from those heights, then biotopes from heights, slopes and
 * a biotope query accelerator. InitializeCache must run before the first Retrieve, because new
 * generators capture the static generators current at creation time.
 */
using System.Collections.Generic;

namespace ylands
{
    public class PersistentBiomeData {
        /// <summary>
        /// Both arrays are flat, with the index voxelX * 128 + voxelZ, and are filled by the
        /// generator.
        /// </summary>
        public int[] MainBiotopes;
        public float[] Heights;
        public readonly VectorI3 Position;

        public const int VoxelsPerBlockX = 128;
        public const int VoxelsPerBlockZ = 128;
		public const int VoxelsPerChunkLog2 = 4;
        public const int VoxelsPerChunk = 1 << VoxelsPerChunkLog2;
        public const int ChunksPerBlock = 8;

        /// <summary>
        /// Non-null until generation succeeds. IsGenerated tests exactly this field.
        /// </summary>
        PersistentBiomeDataGenerator _generator;

        private PersistentBiomeData(VectorI3 position, PersistentBiomeDataGenerator generator) {
            Position = position;
            _generator = generator;
        }

        /// <summary>
        /// Shared by every cache entry and set under _lock by InitializeCache. Generators created
        /// before a later InitializeCache keep the old instances.
        /// </summary>
        public static BiomeGenerator _biomeGen { get; private set; }
        public static HeightMapGenerator _hmGen { get; private set; }
        public static WorldData _world { get; private set; }
        public static BiotopeQueryAccelerator _accelerator { get; private set; }

        /// <summary>
        /// Keys always have y = 0, so every y of a column maps to one entry.
        /// </summary>
        static Dictionary<VectorI3, PersistentBiomeData> _dataCache = new Dictionary<VectorI3, PersistentBiomeData>();
        private static readonly object _lock = new object();

        /// <summary>
        /// Gives an already generated entry a fresh generator, so the next Generate recomputes
        /// heights and biotopes. The existing arrays are reused, because _AllocateDataArrays
        /// allocates only when they are null. Entries not yet generated are left alone.
        /// </summary>
        public static void Reset(VectorI3 blockCoordinates) {
            blockCoordinates.y = 0;
            lock(_lock) {
                PersistentBiomeData data;
                if(_dataCache.TryGetValue(blockCoordinates, out data) && data.IsGenerated) {
                    data._generator = new PersistentBiomeDataGenerator(_biomeGen, _accelerator, _hmGen);
                }
            }
        }

        /// <summary>
        /// Empties the cache and drops the shared generators. _accelerator keeps its value until
        /// the next InitializeCache.
        /// </summary>
        public static void ClearCachedData() {
            lock(_lock) {
                _dataCache.Clear();
                _biomeGen = null;
                _hmGen = null;
                _world = null;
            }
        }

		public static void InitializeCache(WorldData world, BiomeGenerator biomeGen, HeightMapGenerator hmGen) {
            lock(_lock) {
                _dataCache.Clear();
                _accelerator = new BiotopeQueryAccelerator(world.Settings);
                _hmGen = hmGen;
                _biomeGen = biomeGen;
                _world = world;
            }
        }

        /// <summary>
        /// The entry is found or created under the lock, but generation runs outside it, so one
        /// slow block does not stall lookups of other blocks. If two threads generate the same
        /// entry at once, the generator's own lock state lets only one of them compute. With
        /// forceGenerate false, the returned entry may be empty, with null arrays.
        /// </summary>
        public static PersistentBiomeData Retrieve(VectorI3 blockCoordinates, bool forceGenerate, TaskThread thread = null) {
            blockCoordinates.y = 0;
            PersistentBiomeData data;
            lock(_lock) {
                if(!_dataCache.TryGetValue(blockCoordinates, out data)) {
                    var generator = new PersistentBiomeDataGenerator(_biomeGen, _accelerator, _hmGen);
                    data = new PersistentBiomeData(blockCoordinates, generator);
                    _dataCache[blockCoordinates] = data;
                }
            }
            // Generate throws ArgumentNullException through the generator when thread is null and
            // the entry still needs generating.
            if(forceGenerate && !data.IsGenerated) {
                data.Generate(thread);
            }
            return data;
        }

        public bool IsGenerated {
            get {
                return _generator == null;
            }
        }

        /// <summary>
        /// Returns true at once when already generated. The generator is dropped only after
        /// success, so a failed run leaves the entry retryable.
        /// </summary>
        public bool Generate(TaskThread thread) {
            var success = true;
            var generator = _generator;
            if(generator != null) {
                success = generator.Generate(this, thread);
                if(success) {
                    _generator = null;
                }
            }
            return success;
        }

        public void _AllocateDataArrays() {
            if(MainBiotopes == null) {
                // 128 * 128 = 16384 entries each. The null check lets a Reset entry reuse its
                // arrays.
                MainBiotopes = new int[PersistentBiomeData.VoxelsPerBlockX * PersistentBiomeData.VoxelsPerBlockZ];
                Heights = new float[PersistentBiomeData.VoxelsPerBlockX * PersistentBiomeData.VoxelsPerBlockZ];
            }
        }

        public float GetHeightFast(int voxelX, int voxelZ) {
            // The flat index is x * 128 + z. For example, (2, 5) gives 2 * 128 + 5 = 261. There is
            // no bounds check, so both arguments must lie in 0..127.
            var voxelY = voxelX * VoxelsPerBlockX + voxelZ;
            return Heights[voxelY];
        }

        public int GetMainBiotopeFast(int voxelX, int voxelZ) {
            var voxelY = voxelX * VoxelsPerBlockX + voxelZ;
            return MainBiotopes[voxelY];
        }

        public void SetMainBiotope(int voxelX, int voxelZ, int biotope) {
            var voxelY = voxelX * VoxelsPerBlockX + voxelZ;
            MainBiotopes[voxelY] = biotope;
        }

        /// <summary>
        /// Maps a coordinate that may fall outside this block to the block that holds it and to the
        /// local coordinate inside that block. It returns null when that block is not generated.
        /// Passing createIfDoNotExist true forces generation of the neighbour on
        /// GameTaskThread.Instance.
        /// </summary>
        private PersistentBiomeData GetRelativePersistentBiomeDatas(int x, int z, out int newX, out int newZ, bool createIfDoNotExist = true) {
            if(x < 0 || x >= VoxelsPerBlockX || z < 0 || z >= VoxelsPerBlockZ) {
                var dx = 0;
                var dz = 0;
                if(x < 0) {
                    // C# division truncates toward zero, hence the -1: x = -1 gives dx = -1, newX
                    // = 127. Adding 1 first keeps an exact multiple such as x = -128 at dx = -1
                    // and newX = 0.
                    dx = (x + 1) / VoxelsPerBlockX - 1;
                } else if(x >= VoxelsPerBlockX) {
                    // For example, x = 130 gives dx = 1 and x = 256 gives dx = 2.
                    dx = x / VoxelsPerBlockX;
                }
                if(z < 0) {
                    // Same floor division as for x: z = -129 gives (-128) / 128 - 1 = -2.
                    dz = (z + 1) / VoxelsPerBlockZ - 1;
                } else if(z >= VoxelsPerBlockZ) {
                    dz = z / VoxelsPerBlockZ;
                }
                var pos = Position;
                pos.x += dx;
                pos.z += dz;

                // For example, x = 130 with dx = 1 gives newX = 2, and x = -129 with dx = -2 gives
                // newX = 127.
                newX = x - VoxelsPerBlockX * dx;
                newZ = z - VoxelsPerBlockZ * dz;
                var newBiomeData = Retrieve(pos, createIfDoNotExist, GameTaskThread.Instance);

                return newBiomeData.IsGenerated ? newBiomeData : null;
            } else {
                newX = x;
                newZ = z;
                return this;
            }
        }

        // clamps the value if out of bounds
        public int GetMainBiotopeClamp(int x, int z) {
            // Passes false, so no neighbour is generated here. Retrieve still adds an empty cache
            // entry for it. If the neighbour is not ready, the coordinate is clamped to this
            // block's edge: x = -3, z = 10 reads this block's (0, 10).
            var newX = 0;
            var newZ = 0;
            var bd = GetRelativePersistentBiomeDatas(x, z, out newX, out newZ, false);
            if(bd == null) {
                // lets clamp it
                if(x < 0) {
                    x = 0;
                } else if(x >= VoxelsPerBlockX) {
                    x = VoxelsPerBlockX - 1;
                }
                if(z < 0) {
                    z = 0;
                } else if(z >= VoxelsPerBlockZ) {
                    z = VoxelsPerBlockZ - 1;
                }
                return GetMainBiotopeFast(x, z);
            } else {
                return bd.GetMainBiotopeFast(newX, newZ);
            }
        }

        public int GetMainBiotope(int x, int z) {
            var newX = 0;
            var newZ = 0;
            // Generates the neighbour on demand, which can run a whole block generation
            // synchronously on the calling thread.
            var bd = GetRelativePersistentBiomeDatas(x, z, out newX, out newZ);

            // need to use newX and newZ otherwise we index it out of bounds
            return bd.GetMainBiotopeFast(newX, newZ);
        }
	}

    /// <summary>
    /// Fills one PersistentBiomeData once. _lockState goes from free to busy to done, and callers
    /// that find it busy wait until it is done.
    /// </summary>
    public sealed class PersistentBiomeDataGenerator {
        private const int kLockStateFree = 0;
        private const int kLockStateBusy = 1;
        private const int kLockStateDone = 2;

        private BiomeGenerator _biomeGen;
        private HeightMapGenerator _heightmapGen;
        private PersistentBiomeData _target;
        private BiotopeQueryAccelerator _accelerator;
        /// <summary>
        /// Holds one of the three kLockState values. It is changed only through Interlocked and
        /// volatile operations.
        /// </summary>
        private int _lockState;

        public PersistentBiomeDataGenerator(BiomeGenerator biomeGen, BiotopeQueryAccelerator accelerator, HeightMapGenerator heightmapGen) {
            _heightmapGen = heightmapGen;
            _accelerator = accelerator;
            _biomeGen = biomeGen;
            _lockState = kLockStateFree;
        }

        /// <summary>
        /// reentrant: can be called on multiple threads simultaneously, only one of the threads will do the actual generation though
        /// once generated: will return quickly
        /// </summary>
        public bool Generate(PersistentBiomeData target, TaskThread thread) {
            // The thread is required because biotope queries take a per-thread query context from
            // it.
            if(thread == null) {
                throw new System.ArgumentNullException(nameof(thread));
            }

            // Returns at once when done. When free, tries to claim the generator; otherwise it
            // sleeps 10 ms and checks again, so waiting threads return only after the worker has
            // finished.
            while(true) {
                if(_lockState == kLockStateDone) {
                    return true;
                }
                if(_lockState == kLockStateFree) {
                    // Only the thread whose exchange sees free becomes the worker. Any other
                    // thread learns the state that actually held.
                    var oldLockState = System.Threading.Interlocked.CompareExchange(ref _lockState, kLockStateBusy, kLockStateFree);
                    if(oldLockState == kLockStateFree) {
                        break;
                    }
                    if(oldLockState == kLockStateDone) {
                        return true;
                    }
                }
                System.Threading.Thread.Sleep(10);
            }

            _target = target;
            _target._AllocateDataArrays();

            // The order is required: slopes read the finished heights, and biotopes read both
            // heights and slopes.
            var heights = _target.Heights;
            ComputeHeights(heights);

            float[] slopes = Allocator.MallocArray<float>(PersistentBiomeData.VoxelsPerBlockX * PersistentBiomeData.VoxelsPerBlockZ);
            ComputeSlopes(heights, slopes);

            CacheBiotopeData(thread, heights, slopes, _target.MainBiotopes);

            Allocator.FreeArray(slopes);

            // Published only after all arrays are written, so a waiting thread that sees done also
            // sees the filled data.
            System.Threading.Thread.VolatileWrite(ref _lockState, kLockStateDone);

            return true;
        }

        /// <summary>
        /// Chooses each voxel's biotope with the biome generator and the asset database. It uses
        /// the rock variant for slopes of at least 75 degrees and the wet beach variant for heights
        /// strictly between 0.5 and 2.7. When the database has no entry for the id, the id is kept.
        /// </summary>
        void CacheBiotopeDataOld(float[] heights, float[] slopes, int[] outBiotopes) {

            var startX = _target.Position.x * PersistentBiomeData.VoxelsPerBlockX;
            var startZ = _target.Position.z * PersistentBiomeData.VoxelsPerBlockZ;

            var bg = _biomeGen;
            var scratchpad = BiomeGenerator.ComputeScratchpad.Create();

            for(int x = 0, i = 0; x < PersistentBiomeData.VoxelsPerBlockX; ++x) {
                var x0 = startX + x;
                for(int z = 0; z < PersistentBiomeData.VoxelsPerBlockZ; ++z, ++i) {
                    var z0 = startZ + z;

                    // The second argument is whether the height is non-negative. The x and z
                    // passed are world voxel coordinates.
                    var biotopeId = bg.GetBiotopeID(x0, heights[i] >= 0, z0, scratchpad);
                    var biotope = g.DB.GetBiotope(new AssetID(biotopeId));
                    if(biotope != null) {
                        if(slopes[i] >= 75f) {
                            biotopeId = (int)biotope.BiotopeRock.ID;
                        } else if(heights[i] > 0.5f && heights[i] < 2.7f) {
                            biotopeId = (int)biotope.WetBeach.ID;
                        }
                    }

                    outBiotopes[i] = biotopeId;
                }
            }

            scratchpad.Dispose();
        }

        /// <summary>
        /// Same selection rules as CacheBiotopeDataOld, with the three candidate biotopes fetched
        /// from the accelerator in one query. The query context belongs to the calling TaskThread,
        /// so one context is never shared across threads.
        /// </summary>
        void CacheBiotopeData(TaskThread thread, float[] heights, float[] slopes, int[] outBiotopes) {
            var baseX = _target.Position.x * PersistentBiomeData.VoxelsPerBlockX;
            var baseZ = _target.Position.z * PersistentBiomeData.VoxelsPerBlockZ;
            var accelerator = _accelerator;
            var queryContext = thread.GetOrCreateThreadLocal<BiotopeQueryAccelerator.QueryContext>();
            for(int relX = 0, relIndex = 0; relX < PersistentBiomeData.VoxelsPerBlockX; ++relX) {
                var x = baseX + relX;
                for(int relZ = 0; relZ < PersistentBiomeData.VoxelsPerBlockZ; ++relZ, ++relIndex) {
                    var z = baseZ + relZ;
                    var info = accelerator.GetBiotopeInfo(x, heights[relIndex] >= 0, z, queryContext);

                    int biotope;
                    // Slope is tested first, so a voxel with a slope of 80 degrees at height 1.0
                    // becomes rock, not beach.
                    if(slopes[relIndex] >= 75f) {
                        biotope = info.RockBiotope;
                    } else if(heights[relIndex] > 0.5f && heights[relIndex] < 2.7f) {
                        biotope = info.BeachBiotope;
                    } else {
                        biotope = info.BaseBiotope;
                    }
                    outBiotopes[relIndex] = biotope;
                }
            }
        }

        /// <summary>
        /// Same 3 x 3 slope kernel as ComputeSlopes. Neighbours outside the block are queried from
        /// the height-map generator one at a time.
        /// </summary>
        void ComputeSlopesOld(float[] heights, float[] outSlopes) {
            const int kSlopeCalculationDistance = 2;
            const int kRowStep = kSlopeCalculationDistance * PersistentBiomeData.VoxelsPerBlockX;

            var neighbourMatrix = new float[9];

            var startX = _target.Position.x * PersistentBiomeData.VoxelsPerBlockX;
            var startZ = _target.Position.z * PersistentBiomeData.VoxelsPerBlockZ;
            var heightmapGen = _heightmapGen;
            for(int x = 0, i = 0; x < PersistentBiomeData.VoxelsPerBlockX; ++x) {
                var x0 = startX + x;
                for(int z = 0; z < PersistentBiomeData.VoxelsPerBlockZ; ++z, ++i) {
                    var z0 = startZ + z;

                    neighbourMatrix[0] = x < kSlopeCalculationDistance || z < kSlopeCalculationDistance ? heightmapGen.GetHeight(x0 - kSlopeCalculationDistance, z0 - kSlopeCalculationDistance) : heights[i - kRowStep - 2];
                    neighbourMatrix[1] = z < kSlopeCalculationDistance ? heightmapGen.GetHeight(x0, z0 - kSlopeCalculationDistance) : heights[i - 2];
                    neighbourMatrix[2] = x >= PersistentBiomeData.VoxelsPerBlockX - kSlopeCalculationDistance || z < kSlopeCalculationDistance ? heightmapGen.GetHeight(x0 + kSlopeCalculationDistance, z0 - kSlopeCalculationDistance) : heights[i + kRowStep - 2];
                    neighbourMatrix[3] = x < kSlopeCalculationDistance ? heightmapGen.GetHeight(x0 - kSlopeCalculationDistance, z0) : heights[i - kRowStep];
                    neighbourMatrix[5] = x >= PersistentBiomeData.VoxelsPerBlockX - kSlopeCalculationDistance || z < kSlopeCalculationDistance ? heightmapGen.GetHeight(x0 + kSlopeCalculationDistance, z0 - kSlopeCalculationDistance) : heights[i + kRowStep];
                    neighbourMatrix[6] = x < kSlopeCalculationDistance || z >= PersistentBiomeData.VoxelsPerBlockZ - kSlopeCalculationDistance ? heightmapGen.GetHeight(x0 - kSlopeCalculationDistance, z0 + kSlopeCalculationDistance) : heights[i - kRowStep + 2];
                    neighbourMatrix[7] = z >= PersistentBiomeData.VoxelsPerBlockZ - kSlopeCalculationDistance ? heightmapGen.GetHeight(x0, z0 + kSlopeCalculationDistance) : heights[i + 2];
                    neighbourMatrix[8] = x >= PersistentBiomeData.VoxelsPerBlockX - kSlopeCalculationDistance || z >= PersistentBiomeData.VoxelsPerBlockZ - kSlopeCalculationDistance ? heightmapGen.GetHeight(x0 + kSlopeCalculationDistance, z0 + kSlopeCalculationDistance) : heights[i + kRowStep + 2];

                    var normal = new UnityEngine.Vector3(
                        -(neighbourMatrix[2] - neighbourMatrix[0] + 2.0f * (neighbourMatrix[5] - neighbourMatrix[3]) + neighbourMatrix[8] - neighbourMatrix[6]) * 0.25f,
                        1.0f,
                        -(neighbourMatrix[6] - neighbourMatrix[0] + 2.0f * (neighbourMatrix[7] - neighbourMatrix[1]) + neighbourMatrix[8] - neighbourMatrix[2]) * 0.25f);
                    normal = normal.normalized;
                    outSlopes[i] = UnityEngine.Mathf.Acos(normal.y) * UnityEngine.Mathf.Rad2Deg;
                }
            }
        }

        /// <summary>
        /// Builds world positions for all 16384 voxels, then queries heights two rows of 128 at a
        /// time into the shared heights array.
        /// </summary>
        void ComputeHeightsOld(float[] heights) {
            var startX = _target.Position.x * PersistentBiomeData.VoxelsPerBlockX;
            var startZ = _target.Position.z * PersistentBiomeData.VoxelsPerBlockZ;

            var positions = Allocator.MallocArray<UnityEngine.Vector3>(PersistentBiomeData.VoxelsPerBlockX * PersistentBiomeData.VoxelsPerBlockZ);
            var heightmapGen = _heightmapGen;

            for(int x = 0, i = 0; x < PersistentBiomeData.VoxelsPerBlockX; ++x) {
                var x0 = startX + x;
                for(int z = 0; z < PersistentBiomeData.VoxelsPerBlockZ; ++z, ++i) {
                    var z0 = startZ + z;

                    positions[i] = new UnityEngine.Vector3(x0, 0, z0);
                }
            }

            for(int i = 0; i < PersistentBiomeData.VoxelsPerBlockX; i += 2) {
                var startOffset = i * PersistentBiomeData.VoxelsPerBlockX;
                var endOffset = (i + 2) * PersistentBiomeData.VoxelsPerBlockX;
                heightmapGen.GetHeight(positions, heights, startOffset, endOffset);
            }

            Allocator.FreeArray(positions);
        }

        /// <summary>
        /// Fills heights four rows at a time: 4 * 128 = 512 positions per call. The outer counter
        /// is the row index and is added to startX, while j runs along z. For example, the second
        /// batch starts at row 4 and writes heights[512..1023], matching the x * 128 + z layout.
        /// </summary>
        void ComputeHeights(float[] heights) {
            var startX = _target.Position.x * PersistentBiomeData.VoxelsPerBlockX;
            var startZ = _target.Position.z * PersistentBiomeData.VoxelsPerBlockZ;

            const int kBatchSize = PersistentBiomeData.VoxelsPerBlockX * 4;
            var positions = Allocator.MallocArray<UnityEngine.Vector3>(kBatchSize);
            var context = new LibNoise.ModuleComputeContext(kBatchSize, 32);
            var heightmapGen = _heightmapGen;

            for(int z = 0; z < PersistentBiomeData.VoxelsPerBlockZ;) {
                var startOffset = z;
                var offset = 0;
                for(int i = 0; i < 4; ++i) {
                    // Uses the row counter as the x offset. The inner loop runs over z.
                    var x0 = startX + z;
                    for(int j = 0; j < PersistentBiomeData.VoxelsPerBlockX; ++j, ++offset) {
                        var z0 = startZ + j;
                        positions[offset] = new UnityEngine.Vector3(x0, 0, z0);
                    }
                    ++z;
                }
                heightmapGen.GetHeight(new LibNoise.ModuleInput(positions, 0), new LibNoise.ModuleOutput(heights, startOffset * PersistentBiomeData.VoxelsPerBlockX), ref context);
            }

            Allocator.FreeArray(positions);
            // The context is disposed only after the last batch, because every call reuses it.
            context.DisposeRootContext();
        }

        /// <summary>
        /// Estimates each voxel's slope in degrees from a 3 x 3 grid of heights spaced 2 voxels
        /// apart. In the flat index, kRowStep = 256 steps two voxels in x, and +-2 steps two voxels
        /// in z. Neighbours inside the block are read from heights. Neighbours outside it are
        /// collected into one batched height-map query per voxel, and matrixOffsets records which
        /// grid slot each result belongs to.
        /// </summary>
        void ComputeSlopes(float[] heights, float[] outSlopes) {
            const int kSlopeCalculationDistance = 2;
            const int kRowStep = kSlopeCalculationDistance * PersistentBiomeData.VoxelsPerBlockX;

            const int kMatrixBufferCount = 9;
            var neighbourMatrix = Allocator.MallocArray<float>(kMatrixBufferCount);
            var geometryBakeSpace = Allocator.MallocArray<float>(PersistentBiomeData.VoxelsPerBlockX * 4);
            var positions = Allocator.MallocArray<UnityEngine.Vector3>(kMatrixBufferCount);
            var matrixOffsets = Allocator.MallocArray<int>(kMatrixBufferCount);

            var startX = _target.Position.x * PersistentBiomeData.VoxelsPerBlockX;
            var startZ = _target.Position.z * PersistentBiomeData.VoxelsPerBlockZ;
            var heightmapGen = _heightmapGen;
            for(int x = 0, i = 0; x < PersistentBiomeData.VoxelsPerBlockX; ++x) {
                var x0 = startX + x;
                for(int z = 0; z < PersistentBiomeData.VoxelsPerBlockZ; ++z, ++i) {
                    var z0 = startZ + z;

                    int written = 0;
                    if(x < kSlopeCalculationDistance || z < kSlopeCalculationDistance) {
                        positions[written] = new UnityEngine.Vector3(x0 - kSlopeCalculationDistance, 0, z0 - kSlopeCalculationDistance);
                        matrixOffsets[written] = 0; ++written;
                    } else {
                        // Slot 0 is (x-2, z-2), 1 is (x, z-2), 2 is (x+2, z-2), 3 is (x-2, z), 5
                        // is (x+2, z), 6 is (x-2, z+2), 7 is (x, z+2) and 8 is (x+2, z+2). Slot 4,
                        // the centre, is never read.
                        neighbourMatrix[0] = heights[i - kRowStep - 2];
                    }

                    if(z < kSlopeCalculationDistance) {
                        positions[written] = new UnityEngine.Vector3(x0, 0, z0 - kSlopeCalculationDistance);
                        matrixOffsets[written] = 1; ++written;
                    } else {
                        neighbourMatrix[1] = heights[i - 2];
                    }

                    if(x >= PersistentBiomeData.VoxelsPerBlockX - kSlopeCalculationDistance || z < kSlopeCalculationDistance) {
                        positions[written] = new UnityEngine.Vector3(x0 + kSlopeCalculationDistance, 0, z0 - kSlopeCalculationDistance);
                        matrixOffsets[written] = 2; ++written;
                    } else {
                        neighbourMatrix[2] = heights[i + kRowStep - 2];
                    }

                    if(x < kSlopeCalculationDistance) {
                        positions[written] = new UnityEngine.Vector3(x0 - kSlopeCalculationDistance, 0, z0);
                        matrixOffsets[written] = 3; ++written;
                    } else {
                        neighbourMatrix[3] = heights[i - kRowStep];
                    }

                    if(x >= PersistentBiomeData.VoxelsPerBlockX - kSlopeCalculationDistance) {
                        positions[written] = new UnityEngine.Vector3(x0 + kSlopeCalculationDistance, 0, z0);
                        matrixOffsets[written] = 5; ++written;
                    } else {
                        neighbourMatrix[5] = heights[i + kRowStep];
                    }

                    if(x < kSlopeCalculationDistance || z >= PersistentBiomeData.VoxelsPerBlockZ - kSlopeCalculationDistance) {
                        positions[written] = new UnityEngine.Vector3(x0 - kSlopeCalculationDistance, 0, z0 + kSlopeCalculationDistance);
                        matrixOffsets[written] = 6; ++written;
                    } else {
                        neighbourMatrix[6] = heights[i - kRowStep + 2];
                    }

                    if(z >= PersistentBiomeData.VoxelsPerBlockZ - kSlopeCalculationDistance) {
                        positions[written] = new UnityEngine.Vector3(x0, 0, z0 + kSlopeCalculationDistance);
                        matrixOffsets[written] = 7; ++written;
                    } else {
                        neighbourMatrix[7] = heights[i + 2];
                    }

                    if(x >= PersistentBiomeData.VoxelsPerBlockX - kSlopeCalculationDistance || z >= PersistentBiomeData.VoxelsPerBlockZ - kSlopeCalculationDistance) {
                        positions[written] = new UnityEngine.Vector3(x0 + kSlopeCalculationDistance, 0, z0 + kSlopeCalculationDistance);
                        matrixOffsets[written] = 8; ++written;
                    } else {
                        neighbourMatrix[8] = heights[i + kRowStep + 2];
                    }

                    if(written > 0) {
                        // The context works inside geometryBakeSpace and is sized to this voxel's
                        // out-of-block count. That count is at most 5 at a corner.
                        var context = new LibNoise.ModuleComputeContext(geometryBakeSpace, written, written);
                        heightmapGen.GetHeight(new LibNoise.ModuleInput(positions, 0), new LibNoise.ModuleOutput(geometryBakeSpace, 0), ref context);
                        for(var j = 0; j < written; ++j) {
                            neighbourMatrix[matrixOffsets[j]] = geometryBakeSpace[j];
                        }
                    }

                    // Differences along x and along z are weighted 1, 2, 1 and scaled by 0.25,
                    // with y fixed at 1. For example, flat ground gives (0, 1, 0) and 0 degrees. A
                    // rise of 1 per voxel along x gives (4 + 8 + 4) * 0.25 = 4, so the normal is
                    // (-4, 1, 0), its y is 1 / sqrt(17), and the slope is about 76 degrees, which
                    // is at least 75 and so counts as rock.
                    var normal = new UnityEngine.Vector3(
                        -(neighbourMatrix[2] - neighbourMatrix[0] + 2.0f * (neighbourMatrix[5] - neighbourMatrix[3]) + neighbourMatrix[8] - neighbourMatrix[6]) * 0.25f,
                        1.0f,
                        -(neighbourMatrix[6] - neighbourMatrix[0] + 2.0f * (neighbourMatrix[7] - neighbourMatrix[1]) + neighbourMatrix[8] - neighbourMatrix[2]) * 0.25f);
                    normal = normal.normalized;
                    outSlopes[i] = UnityEngine.Mathf.Acos(normal.y) * UnityEngine.Mathf.Rad2Deg;
                }
            }

            Allocator.FreeArray(positions);
            Allocator.FreeArray(geometryBakeSpace);
            Allocator.FreeArray(neighbourMatrix);
            Allocator.FreeArray(matrixOffsets);
        }
    }
}
