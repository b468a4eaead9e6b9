/*
 * Streams voxel terrain blocks in and out to match what an IWorldLoadingStrategy asks for, running
 * generation and mesh building as background tasks and finishing them on the game thread within a
 * per-frame budget. Each budgeted update first drains the queues of finished loaders and builders.
 * It then compares the strategy's wanted set with the map of tracked blocks to cancel, unload,
 * promote or start work, and finally integrates one builder's results at a time. All per-block
 * state lives in one map keyed by packed coordinate, whose entries move from Unloaded through
 * Loaded to Built. Background threads reach the engine only through the two synced finished-task
 * queues and the locked terrain-data pool, and user code plugs in through WorldEngineUserLogic
 * callbacks at each step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace TerrainEngine
{
    /// <summary>
    /// Run registers it with BudgetedFrameUpdate; each frame Update gets a time budget and reports
    /// whether all pending work got finished.
    /// </summary>
    public sealed class WorldEngine : IBudgetedFrameUpdater
    {
        /// <summary>
        /// Code compares these values with &gt;= and &gt;, so the order Unloaded &lt; Loaded &lt;
        /// Built must stay as declared.
        /// </summary>
        public enum BlockState
        {
            Unloaded,
            Loaded,
            Built,
        }

        /// <summary>
        /// Copy of a tracked entry's state, returned by value from GetBlockInfo; the default value
        /// (null Block, both states Unloaded) stands for an untracked coordinate.
        /// </summary>
        public struct BlockInfo
        {
            public TerrainBlock Block;
            public BlockState CurrentState;
            public BlockState TargetState;
        }

        /// <summary>
        /// Iterates loaded blocks currently tracked by the engine. Allocation-free struct enumerator.
        /// </summary>
        public struct BlockEnumerator
        {
            bool _currentBuilt;
            TerrainBlock _block;
            LongMap<BlockStateInfo>.Enumerator _enumerator;

            internal BlockEnumerator(LongMap<BlockStateInfo> map)
            {
                _currentBuilt = false;
                _block = null;
                _enumerator = map.GetEnumerator();
            }

            public TerrainBlock Current
            {
                get { return _block; }
            }

            public bool CurrentIsBuilt
            {
                get { return _currentBuilt; }
            }

            /// <summary>
            /// Gives internal callers the full entry, including its pending task, for the block the
            /// enumerator is positioned on.
            /// </summary>
            internal BlockStateInfo StateInfo
            {
                get { return _enumerator.Value; }
            }

            /// <summary>
            /// Packed block coordinate (<see cref="BlockCoordinatePacker"/>) of the current entry.
            /// </summary>
            public long PackedCoordinate
            {
                get { return _enumerator.Key; }
            }

            /// <summary>Advances to the next block that has a loaded <see cref="TerrainBlock"/> (skips loading-only entries).</summary>
            public bool MoveNext()
            {
                // Entries whose loader hasn't been integrated yet have a null Block; the loop
                // advances past them, so Current is never null after MoveNext returns true.
                for (;;)
                {
                    bool advanced = _enumerator.MoveNext();
                    if (!advanced)
                    {
                        return false;
                    }

                    _block = _enumerator.Value.Block;
                    _currentBuilt = _enumerator.Value.CurrentState == BlockState.Built;
                    if (_block != null)
                    {
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Never null, because the setter replaces null with NullWorldLoadingStrategy.Instance.
        /// </summary>
        IWorldLoadingStrategy _loadingStrategy;

        /// <summary>
        /// The one builder whose game-thread integration is in progress; it may span several frames
        /// and is null between builders.
        /// </summary>
        WorldBlockBuilder _integratedBuilder;

        TerrainInformation _terrainInfo;
        VoxelPalette _palette;
        GameObject _rootGo;
        bool _running;
        /// <summary>
        /// Keyed by BlockCoordinatePacker output. An entry is added when its loader is dispatched
        /// and removed in UpdateBlockStates once UnloadBlock succeeds, so it covers blocks still
        /// being generated (Block null) as well as loaded and built ones.
        /// </summary>
        LongMap<BlockStateInfo> _loadedOrLoading = new LongMap<BlockStateInfo>(100);
        /// <summary>
        /// Per-frame scratch: the strategy fills _blocksToLoadStrategy, which is expanded into
        /// _blocksToLoad; UpdateBlockStates then deletes the coordinates it already tracks, leaving
        /// only blocks that need a new loader.
        /// </summary>
        LongMap<BlockLoadLevel> _blocksToLoad = new LongMap<BlockLoadLevel>(100);
        LongMap<BlockLoadLevel> _blocksToLoadStrategy = new LongMap<BlockLoadLevel>(100);
        /// <summary>
        /// Coordinates that must not be unloaded this frame even though they are not requested for
        /// loading.
        /// </summary>
        LongSet _blocksToPreserve = new LongSet(100);
        Stack<WorldBlockBuilder> _builderPool = new Stack<WorldBlockBuilder>();
        Stack<WorldBlockLoader> _loaderPool = new Stack<WorldBlockLoader>();
        /// <summary>
        /// Builders whose background work finished, waiting in no particular order for
        /// IntegrateBuilders to pick them by priority.
        /// </summary>
        List<WorldBlockBuilder> _buildersToIntegrate = new List<WorldBlockBuilder>(100);
        /// <summary>
        /// _taskScratch and _vectoriScratch are kept index-aligned: entry i of one is a task and
        /// entry i of the other its block coordinate. _vectoriScratch is also reused by
        /// IntegrateBuilders.
        /// </summary>
        List<ITask> _taskScratch = new List<ITask>(100);
        List<float> _floatScratch = new List<float>(100);
        List<VectorI3> _vectoriScratch = new List<VectorI3>(100);
        /// <summary>
        /// Marks block UIDs in use; UID 0 is never handed out, so valid ids run from 1 to
        /// kMaxBlockUid - 1, that is 1 to 511.
        /// </summary>
        bool[] _uidMask = new bool[kMaxBlockUid];
        const int kMaxBlockUid = 512;
        /// <summary>
        /// Scan start for AllocateBlockUid; it moves only past taken slots and wraps from 512 back
        /// to 1.
        /// </summary>
        int _nextId = 1;
        /// <summary>
        /// Indexed by UID; filled when a loader's block is registered and cleared on unload.
        /// </summary>
        TerrainBlock[] _uidToLoadedBlock = new TerrainBlock[kMaxBlockUid];
        Padd64B _padd;
        /// <summary>
        /// Filled by task threads at the end of ITask.Execute and drained by the game thread at the
        /// start of each update.
        /// </summary>
        SyncedIntrusiveQueueStruct<WorldBlockBuilder> _finishedBackgroundBuilders;
        Padd64B _padd1;
        SyncedIntrusiveQueueStruct<WorldBlockLoader> _finishedBackgroundLoaders;
        /// <summary>
        /// Guards the TerrainDatas pool, since canceled loaders free their data from task threads
        /// while the game thread allocates.
        /// </summary>
        Spinlock _terrainDataPoolLock;
        Stack<TerrainDatas> _terrainDataPool = new Stack<TerrainDatas>(128);
        /// <summary>
        /// Recycled TerrainBlock objects; only touched on the game thread.
        /// </summary>
        Stack<TerrainBlock> _blockPool = new Stack<TerrainBlock>(128);
        readonly WorldEngineUserLogic _userLogic = new WorldEngineUserLogic();
        /// <summary>
        /// Arbitrary per-engine values keyed by any object; the parameterless getter uses typeof(T)
        /// as its key.
        /// </summary>
        readonly Dictionary<object, object> _userData = new Dictionary<object, object>(32);

        /// <summary>
        /// Creates a new instance of <see cref="WorldEngine"/>.
        /// </summary>
        /// <param name="rootGo">The GameObject to use as the root container object for loaded terrain.</param>
        /// <param name="info">The description of the world's geometry.</param>
        /// <param name="palette">The list of materials to use when building terrain meshes.</param>
        public static WorldEngine Create(GameObject rootGo, TerrainInformation info, VoxelPalette palette)
        {
            // LoadingStrategy is assigned through the property, so the engine starts with the null
            // strategy object until client code sets another one.
            return new WorldEngine
            {
                _rootGo = rootGo,
                LoadingStrategy = NullWorldLoadingStrategy.Instance,
                _terrainInfo = info,
                _palette = palette
            };
        }

        /// <summary>
        /// Activates the instance of <see cref="WorldEngine"/> to run the engine tasks.
        /// </summary>
        public static void Run(WorldEngine engine)
        {
            // A second Run on the same engine throws instead of registering the updater again.
            if (engine._running)
            {
                throw new InvalidOperationException("WorldEngine was already started");
            }
            engine._running = true;
            BudgetedFrameUpdate.AddUpdater(engine);
        }

        /// <summary>
        /// Exposes callbacks into the world engine workflow to client code.
        /// </summary>
        public WorldEngineUserLogic UserLogic
        {
            get { return _userLogic; }
        }

        /// <summary>
        /// Enumerates loaded blocks the engine is currently tracking. Allocation-free.
        /// </summary>
        public BlockEnumerator GetBlockEnumerator()
        {
            // The enumerator reads the live map; entries still loading, with a null block, are
            // skipped by MoveNext.
            return new BlockEnumerator(_loadedOrLoading);
        }

        /// <summary>
        /// Finds the loaded block information with the coordinates.
        /// </summary>
        /// <param name="coordinates">The block's coordinates.</param>
        /// <returns>The block info, null if the block isn't loaded.</returns>
        public TerrainBlock GetBlockFromCoordinates(VectorI3 coordinates)
        {
            // Lookups must use the same packing as the map keys.
            long packed = BlockCoordinatePacker.Pack(coordinates);
            BlockStateInfo info;
            // Entries waiting for their loader are in the map with CurrentState Unloaded; they
            // fail the >= Loaded test and yield null.
            if (_loadedOrLoading.TryGetValue(packed, out info) && info.CurrentState >= BlockState.Loaded)
            {
                return info.Block;
            }
            return null;
        }

        /// <summary>
        /// The count of loaded blocks
        /// </summary>
        public int GetLoadedBlockCount()
        {
            // Counts every map entry, including those whose loader is still running and whose
            // block is therefore null.
            return _loadedOrLoading.Count;
        }

        /// <summary>
        /// Finds the loaded block using the UID. May be null during load.
        /// </summary>
        /// <param name="id">The block's ID.</param>
        /// <returns>The block, null if the block isn't loaded.</returns>
        public TerrainBlock GetBlockFromUid(int id)
        {
            // No range check: id must be below kMaxBlockUid (512); UID 0 and free slots give null.
            return _uidToLoadedBlock[id];
        }

        /// <summary>
        /// Returns the engine's live array; RegisterTerrain and UnloadBlock write into it through
        /// this method.
        /// </summary>
        public TerrainBlock[] GetUidToBlockMap()
        {
            return _uidToLoadedBlock;
        }

        /// <summary>
        /// checks whether a block is currently built
        /// </summary>
        public bool IsBlockBuilt(VectorI3 coordinate)
        {
            long packed = BlockCoordinatePacker.Pack(coordinate);
            BlockInfo info = GetBlockInfo(packed);
            // An untracked coordinate yields a default BlockInfo whose CurrentState is Unloaded,
            // so it reads as not built.
            return info.CurrentState == BlockState.Built;
        }

        /// <summary>
        /// Gets loading/building shell info for a packed map key. During load, <see cref="BlockInfo.Block"/> may be null.
        /// </summary>
        public BlockInfo GetBlockInfo(long packedCoordinate)
        {
            BlockStateInfo info;
            if (_loadedOrLoading.TryGetValue(packedCoordinate, out info))
            {
                BlockInfo outInfo = new BlockInfo();
                outInfo.Block = info.Block;
                outInfo.CurrentState = info.CurrentState;
                outInfo.TargetState = info.TargetState;
                return outInfo;
            }
            return default(BlockInfo);
        }

        /// <summary>
        /// Gets the field with the type as its key, returns null if it wasn't set.
        /// </summary>
        public T GetUserData<T>()
        {
            object value;
            // A missing key leaves value null; casting that to a reference type T gives null,
            // while for a value type T the unboxing throws.
            _userData.TryGetValue(typeof(T), out value);
            return (T)value;
        }

        /// <summary>
        /// Gets the field with the key as its key, returns null if it wasn't set.
        /// </summary>
        public T GetUserData<T>(object key)
        {
            object value;
            _userData.TryGetValue(key, out value);
            return (T)value;
        }

        /// <summary>
        /// Sets the field with the specified object.
        /// </summary>
        public T SetUserData<T>(object key, T value)
        {
            // Overwrites any previous value under the same key and returns the argument so it can
            // be used inline.
            _userData[key] = value;
            return value;
        }

        public IWorldLoadingStrategy LoadingStrategy
        {
            get
            {
                return _loadingStrategy;
            }
            set
            {
                _loadingStrategy = value ?? NullWorldLoadingStrategy.Instance;
            }
        }

        public TerrainInformation Informations
        {
            get { return _terrainInfo; }
        }

        public VoxelPalette Palette
        {
            get { return _palette; }
        }

        public GameObject RootGameObject
        {
            get { return _rootGo; }
        }

        BudgetedUpdateStatus IBudgetedFrameUpdater.Update(FrameUpdateBudget budget)
        {
            // Finished loaders go first so blocks completed in the background are marked Loaded
            // before DispatchLoadingTasks compares the strategy's wishes with the map; finished
            // builders then join the integration queue.
            ProcessFinishedLoaders();
            ProcessFinishedBuilders();
            bool done = DispatchLoadingTasks(budget);
            if (done)
            {
                // only spend time building a new mesh when loading
                // and/or dispatching tasks is done since mesh building
                // is done on the main thread ,otherwise it will hog
                // all the time and the main thread won't be able to finish
                // its tasks (as they're needed to trigger the loading of new blocks)
                done = IntegrateBuilders(budget);
            }
            // CantFinishTaskYet is reported when dispatch was held back by an unload or when a
            // builder is still integrating or queued.
            return done ? BudgetedUpdateStatus.Done : BudgetedUpdateStatus.CantFinishTaskYet;
        }

        /// <summary>
        /// Only called when _blockPool is empty.
        /// </summary>
        TerrainBlock CreateBlock()
        {
            return new TerrainBlock(this);
        }

#region task execution

        /// <summary>
        /// Shared by loaders and builders so a map entry can hold either in BuilderOrLoader and
        /// cancel it without knowing which.
        /// </summary>
        internal interface ICancelableBlockTask : ITask
        {
            void CancelFromGameThread();
            bool WasCanceled();
            void CleanupAfterCancel(bool isGameThread);
            ushort BlockUid { get; }
            VectorI3 BlockCoordinate { get; }
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method and to LogFormat only take
        /// effect in builds that define the UNITY_EDITOR_ symbol.
        /// </summary>
        [Conditional("UNITY_EDITOR_")]
        private static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Debug.LogError(message);
            }
        }

        [Conditional("UNITY_EDITOR_")]
        private static void LogFormat(string format, params object[] args)
        {
            Debug.LogFormat(format, args);
        }

        void ProcessFinishedBuilders()
        {
            // The chain is followed through _nextNode after each body; pushing a builder onto a
            // Stack doesn't change that link, so recycling inside the loop doesn't cut the walk
            // short.
            for (WorldBlockBuilder loader = _finishedBackgroundBuilders.StealContent(); loader != null; loader = loader._nextNode)
            {
                // A builder canceled while its background work ran is cleaned up here and never
                // integrated; its map entry already dropped the reference in CancelAndClearTask.
                if (loader.WasCanceled())
                {
                    CleanupCanceledBuilder(loader);
                    continue;
                }
                // Creates the block's GameObject and lets user logic start integration; the
                // priority choice happens later in IntegrateBuilders.
                loader.BeginIntegrate();
                _buildersToIntegrate.Add(loader);
            }
        }

        void ProcessFinishedLoaders()
        {
            for (WorldBlockLoader loader = _finishedBackgroundLoaders.StealContent(); loader != null; loader = loader._nextNode)
            {
                if (loader.WasCanceled())
                {
                    // Canceled loaders never register a block: their terrain data is returned
                    // unless the task thread already did so, the UID is released and the loader is
                    // pooled, with no change to the map.
                    loader.CleanupAfterCancel(isGameThread: true);
                    FreeBlockUid(loader.BlockUid);
                    _loaderPool.Push(loader);
                    continue;
                }
                long key = BlockCoordinatePacker.Pack(loader.BlockCoordinate);
                // The entry is still in the map: an entry is removed only after UnloadBlock
                // cancels its loader through CancelAndClearTask, which sends that loader down the
                // branch above.
                int slot = _loadedOrLoading.Find(key);
                // RegisterTerrain runs before the entry is marked Loaded; the entry is changed
                // through Entries[slot] directly so the updates land in the map and not in a copy.
                TerrainBlock block = loader.IntegrateOnGameThread();
                _loadedOrLoading.Entries[slot].Value.Block = block;
                _loadedOrLoading.Entries[slot].Value.BuilderOrLoader = null;
                _loadedOrLoading.Entries[slot].Value.CurrentState = BlockState.Loaded;
                // TargetState isn't checked here; a block that should be Built gets its builder on
                // a later UpdateBlockLoadState pass, which sees CurrentState Loaded and no task.
                _userLogic.OnBlockLoaded(block);
                _loaderPool.Push(loader);
            }
        }

        bool DispatchLoadingTasks(FrameUpdateBudget budget)
        {
            // Check whether we know enough to schedule any tasks at all.
            _blocksToLoad.Clear();
            _blocksToLoadStrategy.Clear();
            _blocksToPreserve.Clear();
            // A false return means the strategy can't decide yet; nothing changes and dispatch
            // counts as done, so builder integration still runs this frame.
            bool tasksReadyToStart = _loadingStrategy.SelectBlocksToLoad(_blocksToLoadStrategy, _blocksToPreserve);
            if (!tasksReadyToStart)
            {
                return true;
            }

            // Adds the blocks the marching-cubes mesher needs on top of those requested, so the
            // merged map, not the strategy's own, drives the state update.
            AddImplicitlyLoadedBlocks(_blocksToLoadStrategy, _blocksToLoad);

            return UpdateBlockStates(budget, _blocksToLoad, _blocksToPreserve);
        }

        /// <summary>
        /// Returns true when the entry may leave the map. The cancel and the unload-request notice
        /// happen only on the first call for an entry, guarded by TargetState; later frames only
        /// retry the final unload.
        /// </summary>
        bool UnloadBlock(ref BlockStateInfo blockInfo)
        {
            if (blockInfo.TargetState != BlockState.Unloaded)
            {
                CancelAndClearTask(ref blockInfo.BuilderOrLoader);
                if (blockInfo.Block != null)
                {
                    _userLogic.OnBlockUnloadRequestIssued(blockInfo.Block);
                }
                blockInfo.TargetState = BlockState.Unloaded;
            }
            // Block is null while the loader hasn't been integrated; the canceled loader cleans
            // itself up in ProcessFinishedLoaders, so the entry can go at once.
            if (blockInfo.Block == null)
            {
                return true;
            }
            // If the block can't unload yet, the entry keeps TargetState Unloaded and
            // UpdateBlockStates calls here again next frame, unless the block is requested again
            // first.
            if (blockInfo.Block.CanUnload)
            {
                // A built block loses its GameObject first; voxel data and neighbour links go in
                // WorldBlockLoader.UnloadBlock.
                if (blockInfo.CurrentState == BlockState.Built)
                {
                    WorldBlockLoader.TeardownBuiltBlock(this, blockInfo.Block);
                }
                WorldBlockLoader.UnloadBlock(this, blockInfo.Block);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Cancels the entry's task and clears the reference held by the entry itself, since it is
        /// passed by ref. Tasks still running in the background are cleaned up when they return
        /// through the finished queues; builders that have already left those queues are cleaned up
        /// here.
        /// </summary>
        void CancelAndClearTask(ref ICancelableBlockTask task)
        {
            if (task != null)
            {
                task.CancelFromGameThread();
                if (task is WorldBlockBuilder builder)
                {
                    // A finished builder either sits in the integration queue or is the one being
                    // integrated; in both cases its resources are released immediately.
                    int id = _buildersToIntegrate.IndexOf(builder);
                    if (id >= 0)
                    {
                        _buildersToIntegrate.RemoveAtViaEndSwap(id);
                        CleanupCanceledBuilder(builder);
                    }
                    else if (builder == _integratedBuilder)
                    {
                        _integratedBuilder = null;
                        CleanupCanceledBuilder(builder);
                    }
                }
                // With the reference cleared, a later UpdateBlockLoadState can start a fresh task
                // if one is needed.
                task = null;
            }
        }

        void UpdateBlockLoadState(ref BlockStateInfo blockInfo, BlockLoadLevel targetLoadLevel, List<VectorI3> taskPositions, List<ITask> tasks)
        {
            // BlockLoadLevel.Load only needs voxel data. Any other level also needs a built mesh.
            BlockState targetState = targetLoadLevel == BlockLoadLevel.Load
                                   ? BlockState.Loaded
                                   : BlockState.Built;

            BlockState prevTargetState = blockInfo.TargetState;
            if (prevTargetState == BlockState.Unloaded)
            {
                // Target Unloaded here means an earlier unload was blocked by CanUnload, so the
                // block is non-null and that unload request is withdrawn.
                _userLogic.OnBlockUnloadRequestCanceled(blockInfo.Block);
            }
            blockInfo.TargetState = targetState;
            BlockState currentState = blockInfo.CurrentState;
            // Target reached: any pending task is surplus, such as a builder for a block that is
            // now only asked to stay Loaded.
            if (currentState == targetState)
            {
                // we're done here.
                CancelAndClearTask(ref blockInfo.BuilderOrLoader);
            }
            else if (currentState == BlockState.Loaded && targetState == BlockState.Built)
            {
                // promote to full build, from a generation task started previously
                if (blockInfo.BuilderOrLoader == null)
                {
                    // if it's too early to build, we don't want a task
                    bool tooEarlToBuild = IsReadyToBuildBlock(blockInfo.Block);
                    // A builder is created only when IsReadyToBuildBlock returns true; otherwise
                    // no task is made and the check repeats on the next frame's pass.
                    if (tooEarlToBuild)
                    {
                        // Builders are pooled; Setup resets all per-build state.
                        WorldBlockBuilder builder = _builderPool.Count > 0 ? _builderPool.Pop() : new WorldBlockBuilder(this);
                        builder.Setup(blockInfo.Block);
                        blockInfo.BuilderOrLoader = builder;
                        tasks.Add(builder);
                        // The coordinate goes in at the same index as the task so the later
                        // priority sort keeps them paired.
                        taskPositions.Add(builder.BlockCoordinate);
                    }
                }
            }
            else if (targetState > BlockState.Unloaded && currentState == BlockState.Unloaded)
            {
                // let the loader finish
            }
            else if (targetState == BlockState.Loaded && currentState == BlockState.Built)
            {
                // Downgrading from Built to Loaded happens at once: the GameObject is destroyed
                // and the voxels stay.
                WorldBlockLoader.TeardownBuiltBlock(this, blockInfo.Block);
                blockInfo.CurrentState = BlockState.Loaded;
            }
            else
            {
                // targetState is always Loaded or Built, and the branches above cover every
                // pairing of that with the three current states.
                Debug.LogErrorFormat("combination: from={0} to={1} unsupported", currentState, targetState);
            }
        }

        /// <summary>
        /// Returns true only when no entry was removed this frame, and only then are loaders
        /// created for new blocks.
        /// </summary>
        bool UpdateBlockStates(FrameUpdateBudget budget, LongMap<BlockLoadLevel> toLoad, LongSet toPreserve)
        {
            // if there's nothing to unload, there's nothing to wait for
            bool everythingWasInPlace = true;
            _taskScratch.Clear();
            _vectoriScratch.Clear();
            var entries = _loadedOrLoading.Entries;
            int slotId = _loadedOrLoading.First();
            while (slotId != 0)
            {
                // Example: the map holds A and B, toLoad is {B: Build, C: Load}, and A is neither
                // wanted nor preserved and can unload. A is removed, the walk stops and false is
                // returned, so C gets no loader this frame; next frame B is updated and C is
                // dispatched with target Loaded.
                long coordinate = entries[slotId].Key;
                BlockLoadLevel plannedLoadLevel;
                bool wasLoaded = toLoad.TryGetValue(coordinate, out plannedLoadLevel);
                // Preserved blocks absent from toLoad also take the else branch, using the
                // plannedLoadLevel that TryGetValue returned for a missing key.
                if (!wasLoaded && !toPreserve.Contains(coordinate))
                {
                    // A block that can't unload yet leaves everythingWasInPlace true, so waiting
                    // on CanUnload doesn't hold back new loads.
                    if (UnloadBlock(ref entries[slotId].Value))
                    {
                        // At most one removal per frame: the loop breaks, so entries after it
                        // aren't updated until the next frame.
                        slotId = _loadedOrLoading.RemoveEntryAndNext(slotId);
                        everythingWasInPlace = false;
                        break;
                    }
                    slotId = _loadedOrLoading.Next(slotId);
                }
                else
                {
                    // Removing tracked coordinates leaves toLoad holding only blocks that need a
                    // new loader.
                    toLoad.Remove(coordinate);
                    UpdateBlockLoadState(ref entries[slotId].Value, plannedLoadLevel, _vectoriScratch, _taskScratch);
                    slotId = _loadedOrLoading.Next(slotId);
                }
            }

            if (everythingWasInPlace)
            {
                foreach (KeyValuePair<long, BlockLoadLevel> pair in toLoad)
                {
                    // New entries start Unloaded with a running loader and a null Block; the UID
                    // is reserved now, but the TerrainBlock is only made on integration.
                    BlockStateInfo info = default(BlockStateInfo);
                    info.CurrentState = BlockState.Unloaded;
                    info.TargetState = pair.Value == BlockLoadLevel.Load ? BlockState.Loaded : BlockState.Built;
                    WorldBlockLoader loader = _loaderPool.Count > 0 ? _loaderPool.Pop() : new WorldBlockLoader(this);
                    VectorI3 unpacked = BlockCoordinatePacker.Unpack(pair.Key);
                    loader.Setup(unpacked, AllocateBlockUid());
                    info.BuilderOrLoader = loader;
                    _taskScratch.Add(loader);
                    _vectoriScratch.Add(unpacked);
                    // The map walk has ended by now, so new entries are added here rather than
                    // inside the loop above.
                    _loadedOrLoading.Set(pair.Key, info);
                }
            }

            if (_taskScratch.Count > 0)
            {
                // Builders for promotions found during the walk and loaders for new blocks are
                // submitted together, ordered by the strategy's priorities.
                SubmitTasksByLoadingPriority(_taskScratch, _vectoriScratch, TaskExecutionPriority.WithFrameUpdate);
            }

            return everythingWasInPlace;
        }

        /// <summary>
        /// Integrates one builder at a time on the game thread, possibly over several frames.
        /// Returns true when no builder was waiting, or when one finished and none remain queued.
        /// </summary>
        bool IntegrateBuilders(FrameUpdateBudget budget)
        {
            if (_integratedBuilder != null && _integratedBuilder.WasCanceled())
            {
                CleanupCanceledBuilder(_integratedBuilder);
                _integratedBuilder = null;
            }
            if (_integratedBuilder == null)
            {
                if (_buildersToIntegrate.Count == 0)
                {
                    return true;
                }
                _vectoriScratch.Clear();
                int i = 0;
                // Canceled builders are purged while the list is read; after a removal i is not
                // advanced, so the element now in slot i is checked too. This keeps
                // _vectoriScratch index-aligned with _buildersToIntegrate.
                while (i < _buildersToIntegrate.Count)
                {
                    if (_buildersToIntegrate[i].WasCanceled())
                    {
                        CleanupCanceledBuilder(_buildersToIntegrate[i]);
                        _buildersToIntegrate.RemoveAtViaEndSwap(i);
                        continue;
                    }
                    _vectoriScratch.Add(_buildersToIntegrate[i].BlockCoordinate);
                    i += 1;
                }
                if (_vectoriScratch.Count == 0)
                {
                    return true;
                }
                // The returned index is valid for both lists because they were filled in the same
                // order.
                int priorityIndex = _loadingStrategy.SelectHighestPriorityBlock(_vectoriScratch);

                _integratedBuilder = _buildersToIntegrate[priorityIndex];
                _buildersToIntegrate.RemoveAtViaEndSwap(priorityIndex);
            }
            // A false return means a user integration step ran out of budget; the same builder
            // continues on the next update.
            bool done = _integratedBuilder.IntegrateOnGameThread(budget);
            if (done)
            {
                long key = BlockCoordinatePacker.Pack(_integratedBuilder.BlockCoordinate);
                int index = _loadedOrLoading.Find(key);
                // The entry still exists: unloading it would have canceled this builder and
                // cleared _integratedBuilder.
                _loadedOrLoading.Entries[index].Value.BuilderOrLoader = null;
                _loadedOrLoading.Entries[index].Value.CurrentState = BlockState.Built;
                _builderPool.Push(_integratedBuilder);
                _integratedBuilder = null;
                // Reports done only if nothing else waits; otherwise the next builder is picked on
                // the next update.
                return _buildersToIntegrate.Count == 0;
            }
            return false;
        }

        /// <summary>
        /// Returns a free UID in 1..511 and marks it taken. _nextId isn't advanced on success, so
        /// the next call finds that slot taken and moves on. Example: with _nextId 510 and both 510
        /// and 511 taken, the scan wraps and returns 1 if it is free.
        /// </summary>
        ushort AllocateBlockUid()
        {
            for (;;)
            {
                if (_uidMask[_nextId] == false)
                {
                    _uidMask[_nextId] = true;
                    return (ushort)_nextId;
                }
                this._nextId += 1;
                if (this._nextId == kMaxBlockUid)
                {
                    this._nextId = 1;
                }
            }
        }

        /// <summary>
        /// Called when a canceled loader is recycled and when a loaded block is unloaded; the id
        /// can then be reused by a later allocation.
        /// </summary>
        void FreeBlockUid(ushort id)
        {
            _uidMask[id] = false;
        }

        void CleanupCanceledBuilder(WorldBlockBuilder builder)
        {
            builder.CleanupAfterCancel(isGameThread: true); // we never work on canceled work from a just finished thread, so this is still ok on the thread
            // FinishCancel... may use objects that don't exstis on the main thread if it was canceled on the main thread  which didn't have to wait for the thread.
            // that's why we must clean this up from the main thread too.
            builder.FinishCancelOnMainThread();
            _builderPool.Push(builder);
        }

        /// <summary>
        /// The strategy returns one priority per coordinate; tasks and priorities are sorted
        /// together in place through GetData over the first tasks.Count items, lowest value first.
        /// Example: priorities [3, 1, 2] for tasks [a, b, c] give [b, c, a].
        /// </summary>
        void SubmitTasksByLoadingPriority(List<ITask> tasks, List<VectorI3> taskBlocks,
            TaskExecutionPriority priorityLevel)
        {
            _floatScratch.Clear();
            _loadingStrategy.AssignBlockPriorities(taskBlocks, _floatScratch);

            ITask[] taskData = tasks.GetData();
            float[] floatData = _floatScratch.GetData();
            Array.Sort(floatData, taskData, 0, tasks.Count, FloatComparer.Instance);
            TaskExecutor.AddTasks(tasks, priorityLevel);
        }

        class FloatComparer : IComparer<float>
        {
            public FloatComparer()
            {

            }

            public int Compare(float a, float b)
            {
                // Plain ascending order; a NaN compares equal to every value.
                return a < b ? -1 : (a > b ? 1 : 0);
            }

            public static readonly FloatComparer Instance = new FloatComparer();
        }

        /// <summary>
        /// Called from task threads at the end of ITask.Execute; the synced queue hands the loader
        /// over to the game thread.
        /// </summary>
        void AddFinishedLoader(WorldBlockLoader loader)
        {
            _finishedBackgroundLoaders.Enqueue(loader);
        }

        void AddFinishedBuilder(WorldBlockBuilder builder)
        {
            _finishedBackgroundBuilders.Enqueue(builder);
        }

        /// <summary>
        /// allLoaded is rebuilt from scratch: explicit entries are copied first, then the
        /// marching-cubes code adds the blocks it needs around them.
        /// </summary>
        static void AddImplicitlyLoadedBlocks(LongMap<BlockLoadLevel> explicitlyLoaded, LongMap<BlockLoadLevel> allLoaded)
        {
            allLoaded.Clear();
            foreach (KeyValuePair<long, BlockLoadLevel> pair in explicitlyLoaded)
            {
                allLoaded.Set(pair.Key, pair.Value);
            }
            TerrainMarchingCubes.AddImplicitlyLoadedBlocks(explicitlyLoaded, allLoaded);
        }

        static bool IsReadyToBuildBlock(TerrainBlock block)
        {
            return TerrainMarchingCubes.IsReadyToBuildTerrain(block);
        }

        /// <summary>
        /// Builds a mesh in two phases: background jobs on a task thread, then budgeted integration
        /// jobs and OnBlockBuilt on the game thread. The block and three neighbours stay retained
        /// from Setup until integration ends or the cancel is finished.
        /// </summary>
        class WorldBlockBuilder : IntrusiveNodeBase<WorldBlockBuilder>, ICancelableBlockTask
        {
            /// <summary>
            /// Integration advances these values one at a time; IntegrateBuilders shares value 1
            /// with _GameThreadTasksBegin, the step the background phase leaves behind.
            /// </summary>
            enum BuildStep
            {
                BackgroundBuild = 0,
                _GameThreadTasksBegin = 1,
                IntegrateBuilders = 1,
                BuildDone = 2,
                GameThreadDone = 3,
            }

            readonly WorldEngine _engine;
            /// <summary>
            /// 0 or 1, written by the game thread and read by the task thread with volatile access;
            /// it is passed by ref to each user job so it can stop early.
            /// </summary>
            int _interrupted;
            BuildStep _currentStep;
            bool _doneCleanup;
            /// <summary>
            /// Index of the integration job to resume at after a frame ran out of budget.
            /// </summary>
            int _integrateIndex;
            readonly WorldBlockBuildContext _context = new WorldBlockBuildContext();
            TerrainBlock _block;
            struct ChunkMeshData
            {
                public int ChunkId;
                public MeshData Data;
            }

            public WorldBlockBuilder(WorldEngine engine){ _engine = engine; }

            public VectorI3 BlockCoordinate { get; private set; }
            public ushort BlockUid { get; private set; }

            /// <summary>
            /// Prepares a pooled builder for a block that is already Loaded; Build_Prepare and
            /// OnBlockBuildBegun run here on the game thread before the task is queued.
            /// </summary>
            public void Setup(TerrainBlock block)
            {
                _integrateIndex = 0;
                _context.Block = block;
                _interrupted = 0;
                BlockCoordinate = block.Coordinates;
                BlockUid = block.UID;
                _block = block;
                _currentStep = BuildStep.BackgroundBuild;
                _doneCleanup = false;
                Retain();
                _engine._userLogic.Build_Prepare(_context);
                _engine._userLogic.OnBlockBuildBegun(block);
            }

            void Retain()
            {
                // Paired with Release, reached after integration completes or in
                // FinishCancelOnMainThread.
                _block.Retain(this);
                _block.RightBlock.Retain(this);
                _block.ForwardBlock.Retain(this);
                _block.RightForwardBlock.Retain(this);
            }

            public void Release()
            {
                _block.Release(this);
                _block.RightBlock.Release(this);
                _block.ForwardBlock.Release(this);
                _block.RightForwardBlock.Release(this);
            }

            public void CancelFromGameThread()
            {
                // Only the first cancel notifies user logic.
                if (_interrupted == 0)
                {
                    _engine._userLogic.OnBlockBuildCanceled(_block);
                    // The volatile write makes the flag visible to the task thread polling
                    // WasCanceled.
                    Thread.VolatileWrite(ref _interrupted, 1);
                }
            }

            public bool WasCanceled()
            {
                return Thread.VolatileRead(ref _interrupted) != 0;
            }

            public void CleanupAfterCancel(bool isGameThread)
            {
                // Reached from the task thread in Execute and again from CleanupCanceledBuilder on
                // the game thread; only the first call runs the user cleanup, and isGameThread
                // tells it which thread it is on.
                if (_doneCleanup)
                {
                    return;
                }
                _doneCleanup = true;
                _engine._userLogic.Build_CleanupAfterCancel(isGameThread, _context);
            }

            public void FinishCancelOnMainThread()
            {
                // Drops the retains taken in Setup, then destroys the block's GameObject and
                // detaches the builder from the block.
                Release();
                UnityEngine.Object.Destroy(_block.Object);
                _block.Object = null;
                _block = null;
            }

            public void BeginIntegrate()
            {
                AssignBlockGameObject();
                _engine._userLogic.Build_BeginIntegrateBackgroundJob(_context);
            }

            public bool IntegrateOnGameThread(FrameUpdateBudget budget)
            {
                // Resumes where the last call stopped; each finished step bumps _currentStep, and
                // Release runs only once the steps reach GameThreadDone.
                while (_currentStep < BuildStep.GameThreadDone)
                {
                    switch (_currentStep)
                    {
                        case BuildStep.IntegrateBuilders:
                        {
                            var doers = _engine._userLogic.Build_IntegrateBackgroundJob;
                            for (int i = _integrateIndex; i < doers.Length; i++)
                            {
                                // A job returning false has used up the budget; its index is saved
                                // and it runs first on the next call.
                                if (!doers[i](_context, budget))
                                {
                                    _integrateIndex = i;
                                    return false;
                                }
                            }
                        }  break;
                        case BuildStep.BuildDone:
                            _engine._userLogic.OnBlockBuilt(_block);
                            break;
                        default:
                            Debug.LogError("unexpected enum " + _currentStep);
                            break;
                    }
                    _currentStep += 1;
                }
                Release();
                return true;
            }

            void AssignBlockGameObject()
            {
                // Created on the game thread, since Unity objects can only be made there.
                _block.Object = new GameObject();
                // Unity 4 transforms are relative to their parent
                _block.Object.transform.SetParent(_engine.RootGameObject.transform, false);
                _block.Object.transform.position = _block.WorldPosition;
            }

            void ITask.Execute(TaskThread thread)
            {
                // Runs on a task thread. The builder is queued back whether canceled or not, so
                // the game thread does the final cleanup.
                BuildBlockInBackground(thread);
                if (WasCanceled())
                {
                    CleanupAfterCancel(isGameThread: false);
                }
                _engine.AddFinishedBuilder(this);
            }

            bool TerrainLoadingDone_GameThread()
            {
                _engine._userLogic.OnBlockBuilt(_block);
                return true;
            }

            void BuildBlockInBackground(TaskThread thread)
            {
                if (WasCanceled())
                {
                    return;
                }
                {
                    var builders = _engine._userLogic.Build_BackgroundJob;
                    for (int i = 0; i < builders.Length; i++)
                    {
                        if (WasCanceled())
                        {
                            return;
                        }
                        builders[i](_context, thread, ref _interrupted);
                    }
                }
                // Only reached when every job ran without a cancel seen between them; a canceled
                // build keeps step BackgroundBuild and is never integrated.
                _currentStep = BuildStep._GameThreadTasksBegin;
            }
        }

        /// <summary>
        /// Generates a block's voxel data: a TerrainDatas comes from the pool in Setup, user
        /// generator jobs fill it on a task thread, and the game thread turns it into a registered
        /// TerrainBlock. Its static helpers also undo that registration and tear down built meshes.
        /// </summary>
        class WorldBlockLoader : IntrusiveNodeBase<WorldBlockLoader>, ICancelableBlockTask
        {
            readonly WorldEngine _engine;
            int _interrupted;
            bool _doneCleanup;
            readonly WorldBlockGenerationContext _context = new WorldBlockGenerationContext();
            TerrainDatas _terrainData;

            public WorldBlockLoader(WorldEngine engine){ _engine = engine; }

            public VectorI3 BlockCoordinate { get; private set; }
            public ushort BlockUid { get; private set; }

            public void Setup(VectorI3 blockCoordinate, ushort blockUid)
            {
                _interrupted = 0;
                BlockCoordinate = blockCoordinate;
                BlockUid = blockUid;
                _doneCleanup = false;
                // Pool access is locked because canceled loaders return their data from task
                // threads.
                _terrainData = _engine.AllocateTerrainDatas(blockCoordinate, blockUid);
                _context.Block = _terrainData;
                _engine._userLogic.Generate_Prepare(_context);
                _engine._userLogic.OnBlockLoadBegun(_terrainData);
            }

            public void CancelFromGameThread()
            {
                if (_interrupted == 0)
                {
                    _engine._userLogic.OnBlockLoadCanceled(_terrainData);
                    Thread.VolatileWrite(ref _interrupted, 1);
                }
            }

            public bool WasCanceled()
            {
                return Thread.VolatileRead(ref _interrupted) != 0;
            }

            void ITask.Execute(TaskThread thread)
            {
                // The loader is queued back whether canceled or not, so the game thread can
                // recycle it and its UID.
                RunGenerators_AnyThread(thread);
                if (WasCanceled())
                {
                    CleanupAfterCancel(isGameThread:false);
                }
                _engine.AddFinishedLoader(this);
            }

            public void CleanupAfterCancel(bool isGameThread)
            {
                if (_doneCleanup)
                {
                    return;
                }
                // The _doneCleanup guard frees the data once, whether the task thread or
                // ProcessFinishedLoaders gets here first.
                _engine._userLogic.Generate_CleanupAfterCancel(_context);
                _doneCleanup = true;
                _engine.FreeTerrainDatas(_terrainData);
                _terrainData = null;
            }

            void RunGenerators_AnyThread(TaskThread thread)
            {
                if (WasCanceled())
                {
                    return;
                }
                var doers = _engine._userLogic.Generate_BackgroundJob;
                for (int i = 0; i < doers.Length; i++)
                {
                    // An exception from one generator is logged with the block coordinates, and
                    // the next generator still runs on the same data.
                    try
                    {
                        doers[i](_context, thread, ref _interrupted);
                    }
                    catch (Exception error)
                    {
                        Debug.LogException(error);
                        Debug.LogErrorFormat("Generator Error : {0}", _terrainData.Coordinates.ToString());
                    }
                    if (WasCanceled())
                    {
                        break;
                    }
                }
            }

            public TerrainBlock IntegrateOnGameThread()
            {
                // Runs on the game thread after generation; Generate_IntegrateBackgroundJob
                // receives the finished TerrainBlock.
                TerrainBlock block = RegisterTerrain(_engine, BlockCoordinate, _terrainData);
                _engine._userLogic.Generate_IntegrateBackgroundJob(_context, block);
                return block;
            }

            /// <summary>
            /// Reuses a pooled block or makes one, then links it with each loaded neighbour in both
            /// directions in a 3x3x3 grid indexed by offset + 1. Example: offset (1, 0, -1) stores
            /// the neighbour at [2, 1, 0] and this block at the neighbour's [0, 1, 2].
            /// </summary>
            static TerrainBlock RegisterTerrain(WorldEngine engine, VectorI3 coordinates, TerrainDatas data)
            {
                TerrainBlock[] map = engine.GetUidToBlockMap();
                int uid = data.UID;
                TerrainBlock block = engine._blockPool.Count > 0 ? engine._blockPool.Pop() : engine.CreateBlock();
                block.Init(data, coordinates, data.UID);
                for (int i = 0; i < BlockHelper.direction.Length; i++)
                {
                    VectorI3 neighborOffset = BlockHelper.direction[i];
                    VectorI3 neighborCoordinate = coordinates + neighborOffset;
                    // Only neighbours whose entries are at least Loaded are linked; blocks still
                    // generating link themselves when they register in turn.
                    TerrainBlock neighbor = engine.GetBlockFromCoordinates(neighborCoordinate);
                    if (neighbor != null)
                    {
                        block[neighborOffset.x + 1, neighborOffset.y + 1, neighborOffset.z + 1] = neighbor;
                        neighbor[2 - (neighborOffset.x + 1), 2 - (neighborOffset.y + 1), 2 - (neighborOffset.z + 1)] = block;
                    }
                }
                // The centre cell points to the block itself.
                block[1, 1, 1] = block;
                // Makes the block reachable through GetBlockFromUid.
                map[uid] = block;
                return block;
            }

            /// <summary>
            /// Reverses RegisterTerrain: each neighbour link is cleared on both sides, the UID slot
            /// is emptied, and the voxel data and UID go back to their pools before the block
            /// object is pooled.
            /// </summary>
            public static void UnloadBlock(WorldEngine engine, TerrainBlock block)
            {
                TerrainBlock[] loaded = engine.GetUidToBlockMap();
                int uid = block.UID;
                for (int dx = -1; dx < 2; dx++)
                {
                    for (int dy = -1; dy < 2; dy++)
                    {
                        for (int dz = -1; dz < 2; dz++)
                        {
                            // The centre cell holds the block itself and is skipped.
                            if (dx == 0 && dy == 0 && dz == 0)
                            {
                                continue;
                            }

                            TerrainBlock neighbor = block[dx + 1, dy + 1, dz + 1];
                            if (neighbor == null)
                            {
                                continue;
                            }
                            neighbor[2 - (dx + 1), 2 - (dy + 1), 2 - (dz + 1)] = null;
                            block[dx + 1, dy + 1, dz + 1] = null;
                        }
                    }
                }
                loaded[uid] = null;
                // User code is told before the voxels are freed, so the callback can still read
                // block.Voxels.
                engine._userLogic.OnBlockUnloaded(block);
                engine.FreeTerrainDatas(block.Voxels);
                engine.FreeBlockUid(block.UID);
                block.Voxels = null;
                // no more ref to GO, should be it
                engine._blockPool.Push(block);
            }

            /// <summary>
            /// Removes only the mesh side of a built block; its voxels and links stay. A throwing
            /// OnBlockTornDown callback is logged so the GameObject is destroyed anyway.
            /// </summary>
            public static void TeardownBuiltBlock(WorldEngine engine, TerrainBlock block)
            {
                try
                {
                    engine._userLogic.OnBlockTornDown(block);
                }
                catch (Exception error)
                {
                    Debug.LogException(error);
                }
                UnityEngine.Object.Destroy(block.Object);
                block.Object = null;
            }
        }

        /// <summary>
        /// The lock only wraps the pop; Init and the UID assignment act on data no other thread
        /// holds.
        /// </summary>
        TerrainDatas AllocateTerrainDatas(VectorI3 position, ushort uid)
        {
            TerrainDatas data = null;
            _terrainDataPoolLock.Acquire();
            if (_terrainDataPool.Count > 0)
            {
                data = _terrainDataPool.Pop();
            }
            _terrainDataPoolLock.Release();
            if (data == null)
            {
                data = new TerrainDatas();
            }
            data.Init(Informations, position);
            data.UID = uid;
            return data;
        }

        void FreeTerrainDatas(TerrainDatas data)
        {
            // Cleared outside the lock, before the data goes back to the pool.
            data.Clear();
            _terrainDataPoolLock.Acquire();
            _terrainDataPool.Push(data);
            _terrainDataPoolLock.Release();
        }
#endregion

        /// <summary>
        /// Mutable struct stored in the map; code changes it through Entries[slot].Value or ref
        /// parameters so updates land in the map rather than in a copy.
        /// </summary>
        internal struct BlockStateInfo
        {
            public BlockState TargetState;
            public BlockState CurrentState;
            /// <summary>
            /// The loader while CurrentState is Unloaded, a builder while promoting Loaded to
            /// Built, or null when no task runs.
            /// </summary>
            public ICancelableBlockTask BuilderOrLoader;
            public TerrainBlock Block;
        };
    }
}
