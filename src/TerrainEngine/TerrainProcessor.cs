/*
 * Turns block voxel data into per-chunk render meshes and mesh colliders, and keeps them alive
 * until their block is torn down. Meshes are generated by tasks that take a TaskThread, either for
 * a whole block (BuildBlock) or for chosen chunks (RebuildChunkMeshes, RebuildFlushedMeshes). The
 * results are applied on the game thread. For a block build the order is BuildBlock, then
 * BeginIntegrateBuild, then IntegrateBuild repeated until it returns true; CleanupCanceledBuild is
 * the cancellation path. Built blocks are tracked in one list that RenderTerrain draws each frame
 * and that the teardown handler empties. Unity meshes, pooled colliders and a MeshData pool shared
 * by the whole engine are reused. Collider changes are buffered and published in batches through
 * OnCollidersUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

using Object = UnityEngine.Object;

namespace TerrainEngine
{
    /// <summary>
    /// This computes the terrain's visual mesh from block data and manages the related resources.
    /// This includes generating the visible geometry used for rendering and physics, as well as manage the lifetimes of
    /// the related resources.
    /// </summary>
    public sealed class TerrainProcessor
    {
        /// <summary>
        /// Static key under which the per-build BlockBuildData is stored on the build context, so
        /// one key is shared by every processor instance.
        /// </summary>
        private static readonly  object     kBuildDataKey = new object();
        private          Material           _sharedTerrainMaterial;
        private          VoxelPalette       _palette;
        private          TerrainInformation _info;
        private          GameObjectPoolInfo _colliderPool;
        private          WorldEngine        _engine;
        private          ThreadSafeObjectPool<MeshData> _meshPool;
        /// <summary>
        /// When true, newly integrated blocks with at least one mesh fade in through a per-block
        /// copy of the terrain material.
        /// </summary>
        private bool     _doFadeIn;

        private const    float              kFadeInSeconds = 1.0f;
        /// <summary>
        /// Multiplying by this turns elapsed fade seconds into a 0..1 alpha without a division per
        /// frame.
        /// </summary>
        private const    float              kFadeInSecondsReciprocal = 1.0f / kFadeInSeconds;

        public enum ColliderUpdateType
        {
            Assign,
            Remove,
        }

        public struct ColliderUpdateEvent
        {
            public ColliderUpdateType Type;
            public MeshCollider       Collider;
        }

        /// <summary>
        /// Whenever colliders are updated, this event will fire. 
        /// </summary>
        public event Action<List<ColliderUpdateEvent>> OnCollidersUpdated = _ => {};
        /// <summary>
        /// Collects Assign and Remove events until FireColliderUpdateEvents passes this same list
        /// to listeners and clears it right after, so a listener that keeps the events must copy
        /// them.
        /// </summary>
        private List<ColliderUpdateEvent> _colliderUpdateBuffer = new List<ColliderUpdateEvent>();

        /// <summary>
        /// One block that is fading in: the per-block material it draws with and the unscaled time
        /// at which the fade ends.
        /// </summary>
        private struct BlockTerrainFadeIn
        {
            public TerrainBlockData Block;
            public float tFadeInDone;
            public Material FadeMaterial;
        }

        readonly List<BlockTerrainFadeIn>    _fadingTerrains = new List<BlockTerrainFadeIn>(32);

        /// <summary>
        /// Per-block terrain state, stored on the block's voxels as user data keyed by its type, so
        /// a rebuilt block reuses the same object. ChunkData maps a chunk id to that chunk's
        /// position, mesh and collider.
        /// </summary>
        public class TerrainBlockData
        {
            public          Material                             Material;
            public          TerrainBlock                         Block;
            public          Transform                            TerrainRoot;
            public readonly IntMap<TerrainChunkData>             ChunkData = new IntMap<TerrainChunkData>(40);
        }

        /// <summary>
        /// Blocks that RenderTerrain draws; entries are added in BeginIntegrateBuild and removed in
        /// OnBlockToredown.
        /// </summary>
        private readonly    List<TerrainBlockData>               _builtTerrains = new List<TerrainBlockData>();

        //===================================================================================================
        // construction
        public TerrainProcessor(WorldEngine engine, GameObjectPoolInfo colliderPool, bool doFadeIn)
        {
            _engine      = engine;
            _colliderPool = colliderPool;
            _info        = engine.Informations;
            _palette     = engine.Palette;
            _sharedTerrainMaterial = _palette.SubmeshClassToMaterial[(int) SubmeshClasses.Terrain];

            // Teardown of a block rolls back everything BeginIntegrateBuild set up for it.
            engine.UserLogic.OnBlockTornDown += OnBlockToredown;
            _meshPool = GetSharedMeshDataPool(engine);
            _doFadeIn = doFadeIn;
        }
        /// <summary>
        /// Returns one MeshData pool per engine, creating it on first use and storing it in the
        /// engine's user data under its own type, so every processor of the same engine draws from
        /// the same pool of at most 256 items.
        /// </summary>
        public static ThreadSafeObjectPool<MeshData> GetSharedMeshDataPool(WorldEngine engine)
        {
            var pool = engine.GetUserData<ThreadSafeObjectPool<MeshData>>();
            if (pool == null)
            {
                const int kMaxPoolSize = 256;
                Func<MeshData> createFunc = () => new MeshData();
                pool = new ThreadSafeObjectPool<MeshData>(createFunc, kMaxPoolSize);
                Type kMeshDataPoolKey = typeof(ThreadSafeObjectPool<MeshData>);
                engine.SetUserData(kMeshDataPoolKey, pool);
            }

            return pool;
        }

        MeshData AllocateMeshData()
        {
            return _meshPool.Acquire();
        }

        /// <summary>
        /// Data is cleared before release, so anything acquired from the pool starts empty.
        /// </summary>
        void FreeMeshData(MeshData data)
        {
            data.Clear();
            _meshPool.Release(data);
        }

        //===================================================================================================
        // mesh updating on the game thread

        readonly Stack<Mesh>                _chunkMeshPool = new Stack<Mesh>(512);
        /// <summary>
        /// Scratch state for RebuildFlushedMeshes, reused across calls; the list can be refilled on
        /// the next call because RebuildChunkMeshes copies it into its own array.
        /// </summary>
        readonly List<TerrainChunk>         _flushChunkList = new List<TerrainChunk>();
        readonly IntSet                     _flushChunkRefSet = new IntSet(32);

        /// <summary>
        /// Draws every chunk of each built block that has chunks, is listed in coordinatesToDraw
        /// and whose bounds intersect the frustum. One identity matrix is reused and only its
        /// translation column is overwritten, so chunks are drawn unrotated and unscaled at their
        /// stored world position, on layer 0, submesh 0, with no shadow casting but with shadow
        /// receiving.
        /// </summary>
        public void RenderTerrain(Camera camera, Plane[] frustum, LongSet coordinatesToDraw)
        {
            var identityWorldMatrix = Matrix4x4.identity;
            
            for (int blockIndex = 0; blockIndex < _builtTerrains.Count; ++blockIndex)
            {
                IntMap<TerrainChunkData> terrainData = _builtTerrains[blockIndex].ChunkData;
                if (terrainData.Count <= 0)
                    continue;

                if (!coordinatesToDraw.Contains(BlockCoordinatePacker.Pack(_builtTerrains[blockIndex].Block.Coordinates)))
                    continue;

                if (!GeometryUtility.TestPlanesAABB(frustum, _builtTerrains[blockIndex].Block.WorldBounds))
                    continue;

                var entries = terrainData.Entries;
                int terrainDataIndex = terrainData.First();
                var chunkMat = _builtTerrains[blockIndex].Material;

                // IntMap iteration uses index 0 as the end marker, so any index above 0 is a live
                // entry.
                while (terrainDataIndex > 0)
                {
                    var terrainChunkData = entries[terrainDataIndex].Value;
                    var chunkPosition = terrainChunkData.Position;
                    identityWorldMatrix.m03 = chunkPosition.x;
                    identityWorldMatrix.m13 = chunkPosition.y;
                    identityWorldMatrix.m23 = chunkPosition.z;

                    Graphics.DrawMesh(terrainChunkData.Mesh, identityWorldMatrix, chunkMat, 0, null, 0, null, false, true);

                    terrainDataIndex = terrainData.Next(terrainDataIndex);
                }
            }
        }

        /// <summary>
        /// after-frame code to cleanup elapsed fade ins
        /// </summary>
        public void UpdateTerrainFadeIn()
        {
            // Unscaled time keeps the fade running at the same pace when the game's time scale
            // changes or is zero.
            var now = Time.unscaledTime;
            // The index only advances when an entry stays; a removal swaps the last entry into
            // slot i, which is then checked in the same pass.
            for (int i = 0; i < _fadingTerrains.Count;)
            {
                var _ = _fadingTerrains[i];
                var timeRemaining = _.tFadeInDone - now;
                if (timeRemaining > 0.0f)
                {
                    // still fading; 
                    float normalizedTime = Mathf.Clamp01((kFadeInSeconds - timeRemaining) * kFadeInSecondsReciprocal);
                    FadeMaterialUtility.SetFadeMaterialAlpha(_.FadeMaterial, normalizedTime);
                    ++i;
                }
                else
                {
                    // all done, we should remove the fade material
                    _.Block.Material = _sharedTerrainMaterial;
                    RawMaterialCache.Release(_.FadeMaterial);
                    _fadingTerrains.RemoveAtViaEndSwap(i);
                }
            }
        }

        struct ChunkMeshUpdate
        {
            public TerrainChunk   Chunk;
            public MeshData       Mesh;
            public ChunkMeshUpdate(TerrainChunk chunk, MeshData mesh) { Chunk = chunk; Mesh = mesh; }
        }

        /// <summary>
        /// Gathers the results of one GenerateChunkMeshTask per chunk. When the last task finishes,
        /// the group is queued as a budgeted frame updater. Its Update then applies every result in
        /// a single call and reports UpdateDone, whatever the budget.
        /// </summary>
        class AssignChunkMeshGroup : IBudgetedFrameUpdater
        {
            public readonly TerrainProcessor   Parent;
            public readonly ChunkMeshUpdate[]  ChunksToUpdate;
            public readonly Callback           OnMeshesAssigned;
            public          int                nChunksRemaining;

            public AssignChunkMeshGroup(TerrainProcessor parent, ChunkMeshUpdate[] chunksToUpdate, Callback onMeshesAssigned)
            {
                this.Parent           = parent;
                // Decremented with Interlocked by each task; the task that brings it to zero
                // schedules the group.
                this.nChunksRemaining = chunksToUpdate.Length;
                this.ChunksToUpdate   = chunksToUpdate;
                this.OnMeshesAssigned = onMeshesAssigned;
                // Sorting by block UID makes each block's chunks contiguous, which both the
                // retain/release walk and Update depend on. Because this runs in the constructor
                // before any task exists, the indices the tasks write to already refer to the
                // sorted order.
                Array.Sort(ChunksToUpdate,
                                  (x, y) => x.Chunk.Block.UID.CompareTo(y.Chunk.Block.UID));
                // Blocks stay retained while meshing runs and are released only at the end of
                // Update.
                RetainReleaseBlocks(retain:true);
            }

            /// <summary>
            /// Calls Retain or Release once per distinct block by skipping over each run of chunks
            /// that share that block.
            /// </summary>
            void RetainReleaseBlocks(bool retain)
            {
                // ChunksToUpdate is now grouped by block, so we take advantage of this here
                int i = 0;
                while (i < ChunksToUpdate.Length)
                {
                    var block = ChunksToUpdate[i].Chunk.Block;
                    if (retain)     block.Retain(this);
                    else            block.Release(this);
                    while   (   i < ChunksToUpdate.Length 
                            &&  ReferenceEquals(block, ChunksToUpdate[i].Chunk.Block))
                    {
                        ++i;
                    }
                }
            }

            BudgetedUpdateStatus IBudgetedFrameUpdater.Update(FrameUpdateBudget budget)
            {
                int i = 0;

                while (i < ChunksToUpdate.Length)
                {
                    var         block   = ChunksToUpdate[i].Chunk.Block;
                    var         data    = block.GetUserData<TerrainBlockData>(typeof(TerrainBlockData));
                    var         ops     = data.ChunkData;
                    // the block may have changed states since preparing the build. check this here
                    bool        builtExpected = Parent._engine.IsBlockBuilt(block.Coordinates);
                    if   ( builtExpected)
                    {
                        // block is built as expected
                        while   (   i < ChunksToUpdate.Length
                                &&  ReferenceEquals(ChunksToUpdate[i].Chunk.Block, block))
                        {
                            var update      = ChunksToUpdate[i++];
                            var meshData    = update.Mesh;
                            // A null mesh means the task produced no valid geometry. Any existing
                            // mesh and collider for the chunk are returned to their pools and its
                            // entry is dropped.
                            if      (meshData == null)
                            {
                                // no mesh data was generated, so the chunk is empty and needs clearing
                                int meshOpIndex = ops.Find(update.Chunk.ChunkId);
                                if (meshOpIndex > 0)
                                {
                                    Parent.EraseChunkMesh(ref ops.Entries[meshOpIndex].Value);
                                    ops.RemoveEntryAndNext(meshOpIndex);
                                }
                            }
                            else
                            {
                                // A newly created entry is default, with null Mesh and Collider,
                                // so AssignChunkMesh and AssignChunkCollider take new objects from
                                // their pools for it.
                                int meshOpIndex = ops.FindOrCreateDefault(update.Chunk.ChunkId);
                                Parent.AssignChunkMesh(ref ops.Entries[meshOpIndex].Value, meshData, update.Chunk);
                                Parent.AssignChunkCollider(ref ops.Entries[meshOpIndex].Value, data.TerrainRoot);
                                MeshData mshdata = update.Mesh;
                                Parent.FreeMeshData(mshdata);
                            }
                        }
                        // Events are published once per built block, after all of that block's
                        // chunks are applied.
                        Parent.FireColliderUpdateEvents();
                    }
                    else
                    {
                        // block changed state, just clean up any allocations from meshing
                        while   (   i < ChunksToUpdate.Length
                                &&  ReferenceEquals(ChunksToUpdate[i].Chunk.Block, block))
                        {
                            MeshData mshdata = ChunksToUpdate[i].Mesh;
                            if (mshdata != null)
                            {
                                // For a block that changed state, only the generated MeshData is
                                // returned to the pool; its chunk entries are left alone.
                                Parent.FreeMeshData(mshdata);
                            }
                            ++i;
                        }
                    }
                }

                // Matches the Retain done in the constructor, and runs before the callback so that
                // callers see the blocks already released.
                RetainReleaseBlocks(retain:false);
                OnMeshesAssigned.Invoke();
                return BudgetedUpdateStatus.UpdateDone;
            }
        }

        /// <summary>
        /// Meshes the given chunks with high-priority tasks and applies the results later on the
        /// game thread. An empty list invokes the callback at once, synchronously.
        /// </summary>
        public void RebuildChunkMeshes(List<TerrainChunk> chunks, Callback onMeshesUpdated)
        {
            if (chunks.Count == 0)
            {
                onMeshesUpdated.Invoke();
                return;
            }

            var setup   = new ChunkMeshUpdate[chunks.Count];
            for(int i = 0; i < chunks.Count; ++i)
            {
                setup[i].Chunk = chunks[i];
            }

            var group = new AssignChunkMeshGroup(this, setup, onMeshesUpdated);
            var tasks = new List<ITask>();
            for(int i = 0; i < chunks.Count; ++i)
            {
                // Each task gets its slot index in the group's sorted array, not in the caller's
                // list.
                tasks.Add(new GenerateChunkMeshTask(group, i));
            }
            TaskExecutor.AddTasks(tasks, TaskExecutionPriority.HIGH_PRIORITY);
        }

        public void RebuildFlushedMeshes(FlushInfo flush, Callback onMeshesUpdated)
        {
            _flushChunkRefSet.Clear();
            // Collecting into a set means a chunk touched several times by the flush is rebuilt
            // only once.
            TerrainMarchingCubes.GetDirtyChunks(flush, _info.VoxelsPerChunk, _flushChunkRefSet);
            var blocks = _engine.GetUidToBlockMap();

            // NOTE: This list must be sorted by terrain block, the grouping loop below depends on this
            var chunks = StaticListInstance<TerrainChunkRef>.ClearAndGet();
            foreach (var combined in _flushChunkRefSet)
            {
                chunks.Add(new TerrainChunkRef(combined));
            }
            chunks.Sort(TerrainChunkRef.GroupByBlockUid.Instance);

            _flushChunkList.Clear();
            for (int i = 0; i < chunks.Count;)
            {
                // accumulate all dirty chunks that lie in this block
                ushort blockUid = chunks[i].BlockId;
                // Dirty chunks of blocks that are not currently built are skipped as a whole run.
                var    block    = blocks[blockUid];

                bool     built = _engine.IsBlockBuilt(block.Coordinates);
                if (built)
                {
                    while (i < chunks.Count && chunks[i].BlockId == blockUid)
                    {
                        _flushChunkList.Add(new TerrainChunk(block, chunks[i].ChunkId));
                        ++i;
                    }
                }
                else
                {
                    while (i < chunks.Count && chunks[i].BlockId == blockUid)
                    {
                        ++i;
                    }
                }
            }

            // The callback still fires, immediately, when nothing is left to rebuild.
            RebuildChunkMeshes(_flushChunkList, onMeshesUpdated);
        }

        public IEnumerable<TerrainBlockData> EnumerateBlockData()
        {
            return _builtTerrains;
        }

        //===================================================================================================
        // build/block pipeline stages

        class BlockBuildData
        {
            /// <summary>
            /// Lets CleanupCanceledBuild tell whether anything was integrated that must be rolled
            /// back.
            /// </summary>
            public bool DidBeginIntegrate;
            public List<ChunkMeshUpdate> Meshes = new List<ChunkMeshUpdate>(32); 
        }

        /// <summary>
        /// Meshes every chunk of the block and stores one ChunkMeshUpdate per chunk that has valid
        /// geometry. A fresh MeshData is allocated only after one is kept, so the spare allocated
        /// at the end is always returned to the pool.
        /// </summary>
        public void BuildBlock(WorldBlockBuildContext context, TaskThread thread, ref int cancel)
        {
            // The same data object is read back by BeginIntegrateBuild, IntegrateBuild and
            // CleanupCanceledBuild through kBuildDataKey.
            var data = context.SetUserData(kBuildDataKey, new BlockBuildData());
            int nChunks = _info.ChunkCount;

            TempMeshData tempMeshData = PoolManager.UPool.TempChunkPool.GetData<TempMeshData>();
            var meshData = AllocateMeshData();

            for (int chunkIndex = 0; chunkIndex < nChunks; ++chunkIndex)
            {
                var chunk = new TerrainChunk(context.Block, chunkIndex);
                TerrainMarchingCubes.GenerateTerrainMesh(thread, context.Block, chunk, _palette, tempMeshData, meshData);
                if (meshData.IsValid())
                {
                    data.Meshes.Add(new ChunkMeshUpdate{Chunk = chunk, Mesh = meshData});
                    meshData = AllocateMeshData();
                    ((IPoolable)tempMeshData).Clear();
                }
            }
            ((IPoolable)tempMeshData).Close();
            FreeMeshData(meshData);
        }

        /// <summary>
        /// Registers the block for drawing and applies all of its render meshes in one step,
        /// leaving colliders for IntegrateBuild. Each MeshData is freed here, but Meshes keeps its
        /// entries because IntegrateBuild reads only their chunk ids.
        /// </summary>
        public void BeginIntegrateBuild(WorldBlockBuildContext context)
        {
            var data = context.GetUserData<BlockBuildData>(kBuildDataKey);
            data.DidBeginIntegrate = true;

            var terrainData = context.Block.Voxels.GetCustomData<TerrainBlockData>();
            if (terrainData == null)
            {
                context.Block.Voxels.SetUserData(typeof(TerrainBlockData), terrainData = new TerrainBlockData());
            }
            var block = context.Block;
            terrainData.Block    = block;
            terrainData.Material = _sharedTerrainMaterial;

            // The "Terrain" child is reused on a rebuild and created once otherwise; it is the
            // parent of the chunk colliders.
            var terrainRoot = block.Object.transform.FindChild("Terrain");
            if (!terrainRoot)
            {
                terrainRoot = new GameObject("Terrain").transform;
                terrainRoot.SetParent(block.Object.transform, false);
                terrainRoot.localPosition = Vector3.zero;
            }
            terrainData.TerrainRoot = terrainRoot;

            var meshes = data.Meshes;
            if (_builtTerrains.Contains(terrainData))
            {
                // The duplicate is only logged; the entry is still added below.
                Debug.LogErrorFormat("double add block data {0} ({1})", block.Coordinates, terrainData.GetHashCode());
            }
            _builtTerrains.Add(terrainData);

            if (meshes.Count > 0)
            {
                for(int i = 0; i < meshes.Count; ++i)
                {
                    var tOps = terrainData.ChunkData;
                    var meshIndex = tOps.FindOrCreateDefault(meshes[i].Chunk.ChunkId);

                    AssignChunkMesh(ref terrainData.ChunkData.Entries[meshIndex].Value, meshes[i].Mesh,    meshes[i].Chunk);
                    FreeMeshData(meshes[i].Mesh);
                }

                // A fade is started only for a block that produced at least one mesh.
                if(_doFadeIn)
                {
                    var fadeMat = RawMaterialCache.Acquire(terrainData.Material);
                    fadeMat.EnableKeyword("CUSTOM_FADE");
                    terrainData.Material = fadeMat;
                    _fadingTerrains.Add(new BlockTerrainFadeIn
                    {
                        Block = terrainData,
                        tFadeInDone = Time.unscaledTime + kFadeInSeconds,
                        FadeMaterial = fadeMat
                    });
                }
            }

            // retain connected blocks
            block.RightBlock.Retain(this);
            // These retains on the right, forward and right-forward neighbours, together with the
            // one above, are paired with the releases in OnBlockToredown.
            block.ForwardBlock.Retain(this);
            block.RightForwardBlock.Retain(this);
        }

        /// <summary>
        /// Adds colliders from the back of the mesh list and stops once the frame budget passes 4
        /// ms, always doing at least one. It returns false while work remains and true when the
        /// list is empty, at which point the build data is removed.
        /// </summary>
        public bool IntegrateBuild(WorldBlockBuildContext context, FrameUpdateBudget budget)
        {
            var build = context.GetUserData<BlockBuildData>(kBuildDataKey);

            var data = context.Block.Voxels.GetCustomData<TerrainBlockData>();
            IntMap<TerrainChunkData>.Entry[] ops = data.ChunkData.Entries;
            while (build.Meshes.Count > 0)
            {
                int i = build.Meshes.Back().Chunk.ChunkId;
                build.Meshes.PopBack();
                // The entry exists because BeginIntegrateBuild created one for each of these chunk
                // ids.
                var chunkIndex = data.ChunkData.Find(i);
                AssignChunkCollider(ref ops[chunkIndex].Value, data.TerrainRoot);

                if (budget.ElapsedMilliseconds() > 4)
                    break;
            }

            FireColliderUpdateEvents();

            if (build.Meshes.Count == 0)
            {
                build.DidBeginIntegrate = false;
                context.RemoveUserData(kBuildDataKey);
                return true;
            }

            return false;
        }

        /// <summary>
        /// On the game thread, a build that already began integrating is undone through the
        /// teardown handler. In every case the build data is detached from the context.
        /// </summary>
        public void CleanupCanceledBuild(bool isGameThread, WorldBlockBuildContext context)
        {
            // the block we are meshing may or may not be alive anymore
            if (isGameThread)
            {
                var build = context.GetUserData<BlockBuildData>(kBuildDataKey);

                // block already in partially integrated state, we will roll everything back
                if (build.DidBeginIntegrate)
                {
                    OnBlockToredown(context.Block);
                }
            }
            context.RemoveUserData(kBuildDataKey);
        }

        //===================================================================================================
        // unity objects management

        private void FireColliderUpdateEvents()
        {
            if (_colliderUpdateBuffer.Count > 0)
            {
                OnCollidersUpdated(_colliderUpdateBuffer);
                _colliderUpdateBuffer.Clear();
            }
        }

        //===================================================================================================
        // lifetime

        void OnBlockToredown(TerrainBlock block)
        {
            // release right/forward terrain blocks
            block.RightBlock.Release(this);
            block.ForwardBlock.Release(this);
            block.RightForwardBlock.Release(this);

            var terrainData = block.GetUserData<TerrainBlockData>(typeof(TerrainBlockData));
            if (!_builtTerrains.Contains(terrainData))
            {
                Debug.LogErrorFormat("invalid remove block data {0} ({1})", block.Coordinates, terrainData.GetHashCode());
            }
            _builtTerrains.Remove(terrainData);
            for(int i = 0; i < _fadingTerrains.Count; ++i)
            {
                if(ReferenceEquals(_fadingTerrains[i].Block,terrainData))
                {
                    _fadingTerrains.RemoveAtViaEndSwap(i);
                    // While a block is fading, its Material is the fade copy, because only the end
                    // of the fade replaces it and that also removes the fade entry.
                    RawMaterialCache.Release(terrainData.Material);
                    break;
                }
            }

            {
                var tOps = terrainData.ChunkData;
                var entries = tOps.Entries;
                int meshIndex = tOps.First();
                while (meshIndex > 0)
                {
                    EraseChunkMesh(ref entries[meshIndex].Value);
                    meshIndex = tOps.Next(meshIndex);
                }
            }

            terrainData.Material        = null;
            terrainData.TerrainRoot     = null;
            terrainData.Block           = null;
            terrainData.ChunkData.Clear();

            FireColliderUpdateEvents();
        }

        /// <summary>
        /// Takes a Unity mesh from the stack or creates one on first use, and records the chunk
        /// position only then. Later calls clear and refill the same mesh.
        /// </summary>
        void AssignChunkMesh(ref TerrainChunkData data, MeshData mesh, TerrainChunk chunk)
        {
            if (data.Mesh == null)
            {
                data.Mesh     = _chunkMeshPool.Count > 0 ? _chunkMeshPool.Pop() : new Mesh();
                data.Position = chunk.WorldPosition;
            }
            else
            {
                data.Mesh.Clear();
            }
            MeshUtils.ApplyMeshData(mesh, data.Mesh, Normals: true, Colors: false);
        }

        void AssignChunkCollider(ref TerrainChunkData data, Transform rootTransform)
        {
            // ReferenceEquals avoids Unity's overloaded null check, so only a truly unassigned
            // field takes a new collider from the pool.
            if (ReferenceEquals(data.Collider, null))
            {
                data.Collider = _colliderPool.GetObject().GetComponent<MeshCollider>();
                var goTransform = data.Collider.transform;
                goTransform.SetParent(rootTransform, false);
                goTransform.position = data.Position;
            }

            // Reassigning sharedMesh on every call makes the collider use the freshly filled mesh.
            data.Collider.sharedMesh = data.Mesh;
            data.Collider.enabled    = true;
            _colliderUpdateBuffer.Add(new ColliderUpdateEvent{Collider = data.Collider, Type = ColliderUpdateType.Assign});
        }

        /// <summary>
        /// Returns the chunk's mesh and collider to their pools. The struct fields are not cleared,
        /// so callers drop the entry or clear the map afterwards.
        /// </summary>
        void EraseChunkMesh(ref TerrainChunkData data)
        {
            if (!ReferenceEquals(data.Mesh, null))
            {
                data.Mesh.Clear();
                _chunkMeshPool.Push(data.Mesh);
            }

            if (!ReferenceEquals(data.Collider, null))
            {
                // The Remove event is queued while the collider is still set, before it is
                // disabled and returned to the pool.
                _colliderUpdateBuffer.Add(new ColliderUpdateEvent{Collider = data.Collider, Type = ColliderUpdateType.Remove});
                data.Collider.enabled = false;
                data.Collider.sharedMesh = null;
                _colliderPool.CloseObject(data.Collider.gameObject);
            }
        }

        public struct TerrainChunkData
        {
            public Vector3    Position;
            public Mesh       Mesh;
            public MeshCollider Collider;
        }

        // generates the mesh of a single chunk of a group
        private class GenerateChunkMeshTask : ITask
        {
            private AssignChunkMeshGroup _completion;
            private int             _index;

            public GenerateChunkMeshTask(AssignChunkMeshGroup continuation, int index)
            {
                _completion = continuation;
                _index      = index;
            }

            /// <summary>
            /// Meshes one chunk and stores the result, or null when the geometry is invalid, in
            /// this task's own slot. Tasks write distinct slots, so they do not share any slot.
            /// </summary>
            public void Execute(TaskThread thread)
            {
                var chunk = _completion.ChunksToUpdate[_index].Chunk;
                var tempMeshData = PoolManager.UPool.TempChunkPool.GetData<TempMeshData>();
                var meshData = _completion.Parent.AllocateMeshData();
                TerrainMarchingCubes.GenerateTerrainMesh(thread, chunk.Block, chunk, _completion.Parent._palette, tempMeshData, meshData);
                if (!meshData.IsValid())
                {
                    _completion.Parent.FreeMeshData(meshData);
                    meshData   = null;
                }
                ((IPoolable)tempMeshData).Close();

                _completion.ChunksToUpdate[_index].Mesh = meshData;
                // Only the task whose decrement reaches zero hands the group to the frame updater,
                // so it is scheduled exactly once.
                if (Interlocked.Decrement(ref _completion.nChunksRemaining) == 0)
                {
                    BudgetedFrameUpdate.AddUpdaterFromAnyThread(_completion);
                }
            }
        }
    }
}
