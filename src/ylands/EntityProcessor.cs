/*
 * Keeps game entities in step with terrain blocks as they load, build, tear down and unload, and
 * reacts to voxel edits. When a generated block begins building on the master, a pooled
 * WorldBlockEntityGenerator runs as a background task. It picks spawn points and creates entities
 * and animals, then queues itself back so the game thread can integrate one generator per budgeted
 * update, which adds the entities to the world and fills the block's spawn list.
 * BudgetedEntitySpawner drains those spawn lists, and the despawn jobs created at teardown, under
 * a shared per-frame millisecond budget. Voxel flushes write per-chunk voxel deltas into the
 * block's world data and, on the master, destroy objects under dug-out voxels and roll loot drops.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Subscribes to terrain engine events in its constructor. It registers itself as a budgeted
    /// frame updater only when the first generator task is queued, and its Update integrates
    /// finished generators.
    /// </summary>
    public sealed class EntityProcessor : IBudgetedFrameUpdater
    {
        /// <summary>
        /// Always returns true.
        /// </summary>
        public static bool bWithAnimals
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public static bool bWithStaticEntities
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The two budgets are never used separately: BudgetedEntitySpawner.Update adds them and
        /// scales the sum by SpawnDespawnBudgetFactor. At the defaults the shared limit is (3.5 +
        /// 2.0) * 1 = 5.5, truncated to 5 ms.
        /// </summary>
        public static float BASE_BUDGET_DESPAWN_MS = 3.5f;
        public static float BASE_BUDGET_SPAWN_MS = 2.0f;

        /// <summary>
        /// Multiplier on the combined spawn/despawn budget; a value of 2 gives 5.5 * 2 = 11 ms per
        /// update.
        /// </summary>
        public static float SpawnDespawnBudgetFactor = 1f;


        private WorldData _world;
        private WorldEngine _engine;


        /// <summary>
        /// The handlers wired here depend on each other. OnBlockLoadBegun attaches the
        /// WorldBlockData that OnBlockLoaded, the build handlers and OnBlockUnloaded all read back
        /// through GetWorldBlockData.
        /// </summary>
        public EntityProcessor(WorldEngine engine, WorldData world)
        {
            _spawnerDespawner = new BudgetedEntitySpawner(engine.GetYlandsLoadStrategy(), world.TerrainInfo);

            YlandSettings settings = world.Settings;
            _seed = settings.GetIntSeed();

            _world = world;
            _engine = engine;
            engine.UserLogic.OnBlockLoadBegun += new Action<TerrainDatas>(OnBlockLoadBegun);
            engine.UserLogic.OnBlockLoaded += new Action<TerrainBlock>(OnBlockLoaded);

            // BlockBuild
            engine.UserLogic.OnBlockBuildBegun += OnBlockBuildBegun;
            engine.UserLogic.OnBlockBuildCanceled += OnBlockBuildCanceled;
            engine.UserLogic.OnBlockBuilt += OnBlockBuilt;
            engine.UserLogic.OnBlockTornDown += OnBlockToredown;
            engine.UserLogic.OnBlockUnloaded += OnBlockUnloaded;
            // Voxel flushes drive delta recording, object destruction and loot in OnFlushVoxels.
            engine.GetModificationInterface().OnFlushVoxels += new Action<FlushInfo>(this.OnFlushVoxels);
            // Loot rolls mix the current clock ticks into the world seed, so drops differ between
            // sessions. Spawn generation does not do this; it seeds only from the world seed and
            // block data.
            _voxelLootRng = new SFastRandom(DateTime.Now.Ticks ^ _seed);

            YlandNoiseBuildContext noiseConfig = engine.GetYlandNoiseBuilder();
            BiomeArea biomeArea = settings.DB.GetBiomeArea(settings.mBiomeAreaID);
            // x is the pass threshold and y the roll range for the per-point global spawn roll in
            // GenerateEntitySpawns.
            _globalGenerateChance = biomeArea.EntityGlobalSpawnChance.x;
            _globalGenerateChanceMax = biomeArea.EntityGlobalSpawnChance.y;

            // Runs once per processor, so every definition later tested with IsValid in
            // GenerateEntitySpawns carries this yland's noise setup.
            foreach (SpawnDefinition spawnDef in settings.DB.SpawnDefinitions)
                spawnDef.InitializeForYland(noiseConfig);

            // Maps a voxel type id to its loot table; OnFlushVoxels looks it up by the type a
            // voxel has after the change. If two voxels share an id, the later one in the list
            // overwrites the earlier.
            _voxelTypeToLoot = new IntMap<VoxelLoot[]>();
            foreach (Voxel item in settings.DB.Voxels)
                _voxelTypeToLoot[item.ID.m_Id] = item.Loot;

            _voxelTypeToLoot.OptimizeForLookup();
        }

        /// <summary>
        /// Gives a non-unit entity its GameObject, optionally simulates a drop to the ground, and
        /// parents it under the block's Entities transform. Returns false when no GameObject could
        /// be assigned, or when the entity's position maps to no world chunk. In the second case
        /// the error is logged after the GameObject has already been assigned.
        /// </summary>
        public static bool SpawnStaticEntity(SpawnJob spawn, EntityBlockData blockData, TerrainEngine.TerrainInformation info)
        {
            Entity entity = spawn.Entity;
            if (entity.GO == null && !entity.UAssignGO())
                return false;

            // Fall is simulated when the job asks for bounce or fall, or when the entity carries
            // SimulateFall. The first argument is false exactly when the job bounces.
            if (spawn.Bounce || spawn.Fall || (spawn.Entity.Flags & EntityFlags.SimulateFall) != 0)
            {
                bool elevate = !spawn.DoNotElevateInitPosition;
                bool onSurface = (spawn.Flags & EntityActivationFlags.SnapDropPosition) != 0;
                CItemDropMovement.SimulateFall(spawn.Entity, !spawn.Bounce, elevate, onSurface);
            }

            // The chunk check uses the position after any fall simulation, so an entity that ended
            // up outside every chunk is rejected here.
            var voxel = info.GetVoxelFromWorldPosition(entity.Position);
            var id = info.GetSafeChunkIdFromVoxel(voxel.x, voxel.y, voxel.z);
            if (id < 0)
            {
                Debug.LogError("Trying to spawn entity \"" + entity.Name + "\" that has no world chunk.");
                return false;
            }
            Transform parent = blockData.BlockEntitiesParent;
            // Anchored entities keep their current parent.
            if (entity.Anchor == null)
                entity.Transform.parent = parent;

            // Contact feedback plays only when a contact-effect flag is set; its last argument is
            // the inverse of the ContactSound flag.
            if ((spawn.Flags & EntityActivationFlags.Mask_ContactEffect) != 0)
                EntityUtility.ContactFeedbackLocal(spawn.Entity.Prototype, spawn.Entity.Position, (spawn.Flags & EntityActivationFlags.ContactSound) == 0);
            return true;
        }

        /// <summary>
        /// Forwards subscriptions to the inner spawner. The spawner raises the event once a block's
        /// AllBlockEntitiesSpawned marker has been popped from its spawn list.
        /// </summary>
        public event Action<TerrainBlock> OnBlockEntitiesSpawned
        {
            add
            {
                _spawnerDespawner.OnBlockEntitiesSpawned += value;
            }
            remove
            {
                _spawnerDespawner.OnBlockEntitiesSpawned -= value;
            }
        }

        /// <summary>
        /// True only after the block's spawn list has been drained down to its end marker. False
        /// for a null block, for a block with no EntityBlockData, or for one torn down since,
        /// because OnBlockToredown clears the flag.
        /// </summary>
        public static bool AreObjectsSpawned(TerrainBlock block)
        {
            if (block == null)
                return false;
            EntityBlockData e = block.GetUserData<EntityBlockData>(typeof(EntityBlockData));
            return e != null && e.InitialSpawnBatchprocessed;
        }

        /// <summary>
        /// Makes three passes over the same flush: record deltas, destroy objects under nearly
        /// emptied voxels, then roll loot.
        /// </summary>
        private void OnFlushVoxels(FlushInfo flush)
        {
            // Only the master records voxel deltas, destroys objects and drops loot. Fluid-flow
            // flushes carry no modification payload and stop after the delta recording below.
            if (!g.IsMaster)
                return;
            VectorI3 blockSize = _world.TerrainInfo.VoxelsPerChunk;
            int chunkIdx = 0;
            // Advances in runs of consecutive entries that share a block, so each run takes that
            // block's lock once. A block that appears in two separate runs is simply handled
            // twice.
            while (chunkIdx < flush.Count)
            {
                TerrainBlock block = flush.PerChunk[chunkIdx].Block;
                TerrainDatas terrainDatas = block.Voxels;

                object userData = terrainDatas != null ? terrainDatas.VolatileUserData : null;

                // Without attached world data there is nowhere to record the delta, so the whole
                // run for this block is skipped. The inner loop must still advance chunkIdx, or
                // the outer loop would never end.
                if (userData == null)
                {
                    while (chunkIdx < flush.Count && flush.PerChunk[chunkIdx].Block == block)
                        chunkIdx++;
                    continue;
                }

                var worldBlock = (WorldBlockData)(userData);
                var voxelDict = worldBlock._voxelData;
                // Holds the lock for the whole run of chunks, serializing these writes with any
                // other code that locks the same dictionary.
                lock (voxelDict)
                {
                    while (chunkIdx < flush.Count && flush.PerChunk[chunkIdx].Block == block)
                    {
                        // Finds this chunk's entry, creating a default one if missing, and gets
                        // its delta map, sized for the number of changed voxels.
                        int idx = voxelDict.FindOrCreateDefault(flush.PerChunk[chunkIdx].Chunk.ChunkId);
                        IntMap<ByteData> voxelsNonDefault = voxelDict.Entries[idx].Value.GetOrAllocateDelta(flush.PerChunk[chunkIdx].Count);
                        FlushInfo.VoxelInfo[] voxels = flush.PerChunk[chunkIdx].PerVoxel;

                        for (int j = 0, voxelCount = flush.PerChunk[chunkIdx].Count; j < voxelCount; ++j)
                        {
                            // Volume is stored as NewVolume * 127.5 truncated to a byte: 1.0
                            // becomes 127 and 0.5 becomes 63. A voxel changed again later
                            // overwrites its earlier entry.
                            voxelsNonDefault[voxels[j].VoxelId] = new ByteData(voxels[j].NewType, (byte)(voxels[j].NewVolume * 127.5f));
                        }

                        ++chunkIdx;
                    }
                }
            }
            if (flush.Origin == FlushInfoOrigin.FluidFlow)
                return;


            // Object destruction happens only in game modes where the player has a character form.
            if (CGameModeManager.Instance.HasPlayerCharacterForm())
            {
                // destruction on terrain annihilation
                float radius = 0.375f;
                // 0.375 is half of the 0.75 spacing between voxel positions used below.
                // sqrt(0.375² * 2) ≈ 0.53 is the half-diagonal of a voxel face, so the sphere
                // reaches the corners of that square.
                radius = Mathf.Sqrt((radius * radius) * 2);
                for (int i = 0; i < flush.Count; ++i)
                {
                    FlushInfo.ChunkInfo info = flush.PerChunk[i];
                    Vector3 position = info.Chunk.WorldPosition;
                    for (int j = 0; j < info.Count; ++j)
                    {
                        FlushInfo.VoxelInfo voxelInfo = info.PerVoxel[j];
                        // A voxel counts as removed only if it lost volume and ended at a byte
                        // volume of 20 or less. Reducing a voxel from 200 to 100 leaves objects
                        // untouched.
                        if (voxelInfo.NewVolumeByte < voxelInfo.OldVolumeByte && voxelInfo.NewVolumeByte <= 20)
                        {
                            // The payload is the user data attached to the modification; its flags
                            // decide whether objects go and whether they disintegrate instead of
                            // taking damage.
                            VoxelModificationPayload payload = (VoxelModificationPayload)voxelInfo.UserData;

                            if ((payload.Flags & VoxelModificationFlags.DESTROY_VOXEL_OBJECTS) != 0)
                            {
                                bool bDisintegrate = (payload.Flags & VoxelModificationFlags.DISINTEGRATE_VOXEL_OBJECTS) == VoxelModificationFlags.DISINTEGRATE_VOXEL_OBJECTS;
                                // Voxel position in world space: the chunk origin plus the
                                // chunk-local voxel coordinate scaled by 0.75.
                                Vector3 worldVoxel = position + TerrainInformation.ChunkLocalVoxelFromVoxelId(voxelInfo.VoxelId) * 0.75f;
                                DestroyObjectsInSphere(worldVoxel, radius, bDisintegrate, payload.PlayerInstigator);
                            }
                        }
                    }
                }
            }

            // Loot pass, separate from destruction; it also runs in modes without a player
            // character form.
            for (int i = 0; i < flush.Count; ++i)
            {
                FlushInfo.ChunkInfo info = flush.PerChunk[i];
                Vector3 position = info.Chunk.WorldPosition;
                var n = info.PerVoxel;
                for (int j = 0; j < info.Count; j++)
                {
                    // Only a loss of at least 20 volume units rolls loot; a delta of -19, or any
                    // gain, is skipped.
                    int volumeDelta = n[j].VolumeDeltaInt;
                    if (volumeDelta > -20)
                        continue;

                    VoxelModificationPayload payload = (VoxelModificationPayload)info.PerVoxel[j].UserData;
                    if ((payload.Flags & VoxelModificationFlags.PROCESS_VOXEL_LOOT) != 0)
                    {
                        VoxelLoot[] loot;
                        // Loot is looked up by the voxel's type after the change; types without an
                        // entry drop nothing.
                        if (!_voxelTypeToLoot.TryGetValue((int)n[j].NewType, out loot))
                            continue;


                        for (int l = 0; l < loot.Length; l++)
                        {
                            // Chance grows linearly with the volume removed. At
                            // ProbabilityPerVoxel 0.4, a full loss of 255 gives 0.4, and a loss of
                            // 51 gives 51 / 255 * 0.4 = 0.08.
                            float chance = -volumeDelta * 1f / 255f * loot[l].ProbabilityPerVoxel;
                            if (_voxelLootRng.randomPosFloat() >= chance)
                                continue;
                            // Stack size is MinStack plus a random draw bounded by MaxStack + 1; a
                            // result of zero or less drops nothing.
                            int addCount = loot[l].MinStack + _voxelLootRng.randomIntAbs(loot[l].MaxStack + 1);
                            if (addCount <= 0)
                                continue;

                            var droppedItem = loot[l].Loot;
                            var player = _world.LookupPlayer(payload.PlayerInstigator);
                            // Items flagged DropToInventory go straight into the instigating
                            // player's inventory when it has room for the whole stack. Otherwise
                            // they fall through to a world drop.
                            if (player != null && droppedItem.DropToInventory)
                            {
                                if (player.Inventory.HasSpaceFor(droppedItem, addCount))
                                {
                                    player.AddItem(droppedItem, addCount, InventoryChangeCause.LOOT_AUTOMATIC, true);
                                    continue;
                                }
                            }


                            var dropPosition = position + TerrainInformation.ChunkLocalVoxelFromVoxelId(n[j].VoxelId) * 0.75f;
                            // A drop within 4.5 units of the player (4.5² = 20.25) is moved to the
                            // player's position. When the player has a transform, it is placed 0.3
                            // units behind their facing direction.
                            if (player != null && (dropPosition - player.Position).sqrMagnitude < 20.25f)
                            {
                                dropPosition = player.Position;
                                if (player.Transform != null)
                                    dropPosition -= player.Transform.forward * 0.3f;
                            }
                            ItemUtils.SpawnItemDropSnapped(droppedItem, addCount, dropPosition, 0.5f, 0f, 3f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reused result buffer. OverlapSphereNonAlloc fills at most 64 colliders, so any beyond
        /// that in one sphere are not processed.
        /// </summary>
        private Collider[] _overlapSphereBuffer = new Collider[64];
        /// <summary>
        /// Goes through the static interactive colliders in the sphere. Small or trigger
        /// spawn-chain entities are destroyed when the edit counts as brush mode; other
        /// non-building entities get fudge-fall handling from the flusher. Units are never touched.
        /// </summary>
        private void DestroyObjectsInSphere(Vector3 center, float radius, bool bDisintegrate, TransientPlayerId optInstigator)
        {
            int delisions = Physics.OverlapSphereNonAlloc(center, radius, _overlapSphereBuffer, g.Constant.MaskAllStaticInteractive);
            if (delisions == 0)
                return;

            Player player = _world.LookupPlayer(optInstigator);
            // With no resolvable instigator the edit counts as brush mode. With a player, only the
            // dig, hole, flat and tunnel-excavation actions count.
            bool inBrushMode = true;
            if (player != null)
            {
                inBrushMode = player.ActiveItemAction is YDigAction || player.ActiveItemAction is YHoleAction ||
                             player.ActiveItemAction is YFlatAction || player.ActiveItemAction is ExcavateTunnelAction;
            }

            for (int i = 0; i < delisions; i++)
            {
                CEntityScript component = _overlapSphereBuffer[i].GetComponent<CEntityScript>();
                if (component.IsNull())
                    continue;
                Entity entity = component.Entity;
                if (entity is Unit)
                    continue;

                var collider = _overlapSphereBuffer[i];
                // Disintegrate physics enabled volumes
                float colliderVolume = collider.bounds.size.x * collider.bounds.size.y * collider.bounds.size.z;

                // The bounds volume is axis-aligned. Example: bounds of 0.2 × 0.2 × 0.2 give
                // 0.008, under the 0.01 cut-off, so a spawn-chain entity with them is destroyed in
                // brush mode. At 0.3 cubed (0.027) it goes to the else branch instead.
                if (inBrushMode && entity.GetModule<SpawnChainBehaviorModule>() != null &&
                    (collider.isTrigger || colliderVolume <= 0.01f))
                {
                    if (bDisintegrate)
                        entity.UDisintegrate(player);
                    else
                        entity.UReceiveDamage(10000, player, DamageCause._START, DamageType._BEGIN);
                }
                else
                {
                    // Colliders on the buildings layer are left alone; other entities are passed
                    // to AddFudgeFall on the modification flusher.
                    if (collider.gameObject.layer != g.Constant.LayerBuildings)
                        TerrainModificationFlusher.Instance.AddFudgeFall(entity);
                }
            }
        }

        /// <summary>
        /// Runs at load start so the block's WorldBlockData is attached to its voxel data before
        /// any later handler for that block reads it.
        /// </summary>
        private void OnBlockLoadBegun(TerrainDatas data)
        {
            WorldBlockData d = _world.GetBlockData(data.Coordinates, true);
            data.SetWorldBlockData(d);
        }

        /// <summary>
        /// Back-reference from world data to the loaded block; OnBlockUnloaded clears it again.
        /// </summary>
        private void OnBlockLoaded(TerrainBlock block)
        {
            WorldBlockData d = block.Voxels.GetWorldBlockData();
            d.TerrainBlock = block;
        }

        /// <summary>
        /// Registers the processor with BudgetedFrameUpdate at most once for its lifetime.
        /// </summary>
        private void EnsureAdded()
        {
            if (_added)
                return;
            BudgetedFrameUpdate.AddUpdater(this);
            _added = true;
        }

        /// <summary>
        /// Generation runs at most once per WorldBlockData. On non-master peers, in non-generated
        /// worlds, or when DebugGenerateEntitites is false, the flag is set straight away, so
        /// OnBlockBuilt queues the stored entities immediately.
        /// </summary>
        private void OnBlockBuildBegun(TerrainBlock block)
        {
            WorldBlockData data = block.Voxels.GetWorldBlockData();
            if (!data.bGeneratedSpawnsProcessed)
            {
                if (g.IsMaster && data.World.Settings.IsGenerated && GameConfig.GetBool("DebugGenerateEntitites", true))
                {
                    List<AnimalBlockData> animalSpawns;
                    // A missing entry leaves animalSpawns null, which CreateAnimals treats as no
                    // animals.
                    data.World.Settings.mAnimalOccurences.TryGetValue(data.Position, out animalSpawns);

                    // Generators are reused from the pool that ProcessFinishedGenerators refills.
                    var generator = _generatorPool.Count > 0 ? _generatorPool.Pop() : new WorldBlockEntityGenerator(this, _engine);
                    generator.Setup(block, data, animalSpawns);

                    TaskExecutor.AddTask(generator, TaskExecutionPriority.Normal);
                    // Without this registration, finished generators would never be integrated.
                    EnsureAdded();
                }
                else
                {
                    data.bGeneratedSpawnsProcessed = true;
                }
            }
        }

        /// <summary>
        /// Drops pending spawn jobs for a cancelled build; the block's entities in world data are
        /// not touched here.
        /// </summary>
        private void OnBlockBuildCanceled(TerrainBlock block)
        {
            EntityBlockData e = block.GetUserData<EntityBlockData>(typeof(EntityBlockData));
            if (e != null)
                e.SpawnList.Clear();
        }

        /// <summary>
        /// Creates or reuses the block's EntityBlockData and its Entities child transform, then
        /// registers the block with the spawner. If generation is already done or was skipped, the
        /// stored entities are queued now. Otherwise IntegrateOnGameThread queues them when the
        /// generator completes.
        /// </summary>
        private void OnBlockBuilt(TerrainBlock block)
        {
            // Entities data init
            var data = block.GetUserData<EntityBlockData>(typeof(EntityBlockData));
            if (data == null)
            {
                data = block.SetUserData(typeof(EntityBlockData), new EntityBlockData());
            }
            data.Block = block;
            // An existing Entities child under the block object is reused rather than duplicated.
            Transform entitiesParent = block.Object.transform.FindChild("Entities");
            if (entitiesParent == null)
            {
                entitiesParent = new GameObject("Entities").transform;
                entitiesParent.SetParent(block.Object.transform, false);
                entitiesParent.localPosition = Vector3.zero;
            }
            data.BlockEntitiesParent = entitiesParent;

            _spawnerDespawner.OnBlockBuilt(data);

            var worldBlockData = block.GetWorldBlockData();
            if (worldBlockData.bGeneratedSpawnsProcessed)
                EnqueueBlockEntitiesToSpawn(GameTaskThread.Instance, worldBlockData, data.SpawnList);
        }

        /// <summary>
        /// Order matters here. The spawner reads BlockEntitiesParent to build its despawn job
        /// before this method detaches and nulls it. The detached, inactive container is destroyed
        /// later by the spawner, once all its entities are removed.
        /// </summary>
        private void OnBlockToredown(TerrainBlock block)
        {
            var blockData = block.GetUserData<EntityBlockData>(typeof(EntityBlockData));

            _spawnerDespawner.OnBlockToreDown(blockData);

            blockData.BlockEntitiesParent.gameObject.SetActive(false);
            blockData.BlockEntitiesParent.SetParent(null, false);
            // Resetting the flag makes AreObjectsSpawned return false until the next build
            // finishes spawning.
            blockData.InitialSpawnBatchprocessed = false;
            blockData.BlockEntitiesParent = null;
            blockData.SpawnList.Clear();
        }

        /// <summary>
        /// Breaks the link both ways: the world data no longer points at the block, and the voxel
        /// data no longer carries the world data.
        /// </summary>
        private void OnBlockUnloaded(TerrainBlock Terrain)
        {
            WorldBlockData d = Terrain.GetWorldBlockData();
            d.TerrainBlock = null;
            Terrain.Voxels.SetWorldBlockData(null);
        }

        private BudgetedEntitySpawner _spawnerDespawner;

        SFastRandom _voxelLootRng;
        IntMap<VoxelLoot[]> _voxelTypeToLoot;
        Padd64B _padd;
        /// <summary>
        /// Global spawn roll threshold and range from the biome area; generator tasks read them
        /// from the task thread.
        /// </summary>
        int _globalGenerateChance;
        int _globalGenerateChanceMax;
        /// <summary>
        /// Integer world seed used for spawn generation and mixed into the loot RNG.
        /// </summary>
        int _seed;
        /// <summary>
        /// Set by EnsureAdded and never cleared.
        /// </summary>
        bool _added;

        /// <summary>
        /// Integrates at most one finished generator per call and always reports DoneWaiting.
        /// </summary>
        BudgetedUpdateStatus IBudgetedFrameUpdater.Update(FrameUpdateBudget budget)
        {
            ProcessFinishedGenerators();
            return BudgetedUpdateStatus.DoneWaiting;
        }


        /// <summary>
        /// Game-thread worker that first finishes pending despawn jobs in order. It then spawns
        /// entities for the highest-priority block that still has spawn jobs, all within one shared
        /// millisecond budget per update.
        /// </summary>
        class BudgetedEntitySpawner : IBudgetedFrameUpdater
        {
            /// <summary>
            /// Starts as an empty delegate so Invoke needs no null check when nothing is
            /// subscribed.
            /// </summary>
            public Action<TerrainBlock> OnBlockEntitiesSpawned = (TerrainBlock a) => { };

            private YlandsWorldLoadingStrategy _loadStrategy;

            /// <summary>
            /// Despawn jobs are processed from the front, so blocks are emptied in teardown order.
            /// </summary>
            private List<BlockDespawnJob> _despawnJobs = new List<BlockDespawnJob>(100);

            /// <summary>
            /// Parallel to _spawnJobData: index i in both lists refers to the same built block, and
            /// every add or removal is applied to both so they stay aligned.
            /// </summary>
            private List<VectorI3> _spawnJobCoordinates = new List<VectorI3>(100);
            private List<EntityBlockData> _spawnJobData = new List<EntityBlockData>(100);

            struct BlockSpawnJob
            {
                public EntityBlockData Data;

                public Vector3 Center;

                /// <summary>
                /// A job is hot while its block still has spawn jobs left.
                /// </summary>
                public bool Hot
                {
                    get
                    {
                        return Data.SpawnList.Count > 0;
                    }
                }

                public override string ToString()
                {
                    if (Data == null)
                        return "null";

                    return string.Format("{0}", Data.SpawnList.Count);
                }
            }

            /// <summary>
            /// A torn-down block's detached entity container, plus the entities still to remove
            /// from it. The container is destroyed only after the list is empty.
            /// </summary>
            struct BlockDespawnJob
            {
                public GameObject BlockObject;
                public List<Entity> ToDespawn;
            }

            /// <summary>
            /// Keeps the spawner from being registered with BudgetedFrameUpdate more than once.
            /// </summary>
            bool _bProcessing = false;

            TerrainInformation _terrainInfo;

            public BudgetedEntitySpawner(YlandsWorldLoadingStrategy loadStrategy, TerrainEngine.TerrainInformation info)
            {
                _terrainInfo = info;
                _loadStrategy = loadStrategy;
            }

            /// <summary>
            /// Debug listing of each tracked block as "coordinates: pending spawn count".
            /// </summary>
            string[] DebugViewSpawnJobs
            {
                get
                {
                    var result = new string[_spawnJobData.Count];
                    for (int i = 0; i < result.Length; ++i)
                    {
                        result[i] = string.Format("{0}: {1}", _spawnJobCoordinates[i], _spawnJobData[i].SpawnList.Count);
                    }
                    return result;
                }
            }

            /// <summary>
            /// Tracks every built block, even one with an empty spawn list; Update only works on
            /// blocks whose list is non-empty.
            /// </summary>
            public void OnBlockBuilt(EntityBlockData blockData)
            {
                _spawnJobData.Add(blockData);
                _spawnJobCoordinates.Add(blockData.Block.Coordinates);

                EnsureAddedToProcessor();
            }

            public void OnBlockToreDown(EntityBlockData blockData)
            {
                // Linear search by reference for the block's entry.
                int index = -1;
                for (int i = 0; i < _spawnJobData.Count; ++i)
                {
                    if (_spawnJobData[i] == blockData)
                    {
                        index = i;
                        break;
                    }
                }

                // End-swap removal reorders the lists, which is harmless because Update picks
                // blocks by priority rather than by position.
                _spawnJobData.RemoveAtViaEndSwap(index);
                _spawnJobCoordinates.RemoveAtViaEndSwap(index);

                var despawn = new BlockDespawnJob()
                {
                    BlockObject = blockData.BlockEntitiesParent.gameObject,
                    ToDespawn = AllocateEntityList(),
                };

                var worldBlockData = blockData.Block.GetWorldBlockData();
                // Pre-sizes the pooled list with 100 spare slots over the block's entity count.
                int desiredCount = worldBlockData._entities.Count + 100;
                List<Entity> toDespawn = despawn.ToDespawn;
                if (toDespawn.Capacity < desiredCount)
                    toDespawn.Capacity = desiredCount ;
                // The master removes every entity's GameObject. Other peers skip units, matching
                // EnqueueBlockEntitiesToSpawn, which never queues units there.
                if (g.IsMaster)
                {
                    foreach (var entity in worldBlockData._entities)
                    {
                        toDespawn.Add(entity.Value);
                    }
                }
                else
                {
                    foreach (var entity in worldBlockData._entities)
                    {
                        if (entity.Value is Unit)
                            continue;
                        toDespawn.Add(entity.Value);
                    }
                }

                _despawnJobs.Add(despawn);

                EnsureAddedToProcessor();
            }

            /// <summary>
            /// Cleared before going back to the shared pool, so the next Acquire gets an empty
            /// list.
            /// </summary>
            static void FreeEntityList(List<Entity> list)
            {
                list.Clear();
                SimpleObjectPool<List<Entity>>.Global.Release(list);
            }

            static List<Entity> AllocateEntityList()
            {
                return SimpleObjectPool<List<Entity>>.Global.Acquire();
            }

            void EnsureAddedToProcessor()
            {
                if (!_bProcessing)
                {
                    _bProcessing = true;
                    BudgetedFrameUpdate.AddUpdater(this);
                }
            }

            public BudgetedUpdateStatus Update(FrameUpdateBudget budget)
            {
                if (g.IsCleaningUp)
                    return BudgetedUpdateStatus.Done;

                // One limit covers both phases: at the defaults (3.5 + 2.0) * 1 = 5.5 truncates to
                // 5 ms. Elapsed time is measured over the whole update, so time spent despawning
                // reduces what is left for spawning.
                long maxMillis = (long)((BASE_BUDGET_DESPAWN_MS + BASE_BUDGET_SPAWN_MS) * SpawnDespawnBudgetFactor);

                // The local player's own entity keeps its GameObject during despawn.
                var playerId = g.Player == null ? Yuid.Empty : g.Player.Uid;

                while (_despawnJobs.Count > 0)
                {
                    var toDespawn = _despawnJobs[0].ToDespawn;

                    // Entities are removed from the end so each RemoveAt is cheap. The budget is
                    // checked every 20 entities: with 50 entities, i starts at 49 and checks
                    // happen at 29 and 9.
                    int i = toDespawn.Count - 1;
                    int nextBudgetCheck = i - 20;
                    for (; i >= 0; i--)
                    {
                        Entity e = toDespawn[i];
                        toDespawn.RemoveAt(i);
                        if (e.GO != null && e.Uid != playerId)
                            e.URemoveGO();
                        if (nextBudgetCheck == i)
                        {
                            // Returning Pending mid-job leaves the job at the front holding only
                            // its remaining entities, so the next update resumes it.
                            if (budget.ElapsedMilliseconds() > maxMillis)
                                return BudgetedUpdateStatus.Pending;

                            nextBudgetCheck -= 20;
                        }
                    }

                    // Only a fully drained job frees its pooled list and destroys its container.
                    FreeEntityList(_despawnJobs[0].ToDespawn);
                    GameObject.Destroy(_despawnJobs[0].BlockObject);
                    _despawnJobs.RemoveAt(0);
                }

                // Shared static lists reused each update. They hold only the hot blocks, and
                // spawnJobIndices maps a position in spawnJobCoordinates back to the full lists.
                var spawnJobIndices = StaticListInstance<int>.ClearAndGet();
                var spawnJobCoordinates = StaticListInstance<VectorI3>.ClearAndGet();
                int hotSpawnJobs = 0;
                for (int i = 0; i < _spawnJobCoordinates.Count; ++i)
                {
                    bool hot = _spawnJobData[i].SpawnList.Count > 0;
                    if (hot)
                    {
                        ++hotSpawnJobs;

                        spawnJobIndices.Add(i);
                        spawnJobCoordinates.Add(_spawnJobCoordinates[i]);
                    }
                }

                if (hotSpawnJobs == 0)
                    return BudgetedUpdateStatus.DoneWaiting;

                // The load strategy returns an index into the hot coordinates list, not into
                // _spawnJobData, hence the lookup through spawnJobIndices.
                int chosen = _loadStrategy.SelectHighestPriorityBlock(spawnJobCoordinates);

                // At most one block is worked on per update.
                bool budgetPending = !UpdateBlockEntitySpawns(_spawnJobData[spawnJobIndices[chosen]], budget, maxMillis);

                // Pending asks to be called again. It is also returned when more than two blocks
                // are hot, even if this block finished within budget; with one or two hot blocks
                // and budget to spare, DoneWaiting is returned.
                if (budgetPending || hotSpawnJobs > 2)
                    return BudgetedUpdateStatus.Pending;

                return BudgetedUpdateStatus.DoneWaiting;
            }

            /// <summary>
            /// Pops spawn jobs from the end of the block's list until the list is empty or the
            /// budget runs out, and returns false only in the latter case. The end marker, queued
            /// below the entities by EnqueueBlockEntitiesToSpawn, is popped after all of them.
            /// </summary>
            private bool UpdateBlockEntitySpawns(EntityBlockData blockData, FrameUpdateBudget budget, long budgetMillis)
            {
                bool allSpawned = false;

                var list = blockData.SpawnList;

                int i = list.Count - 1;
                // The budget is checked every 3 jobs: with 10 jobs, i starts at 9 and the first
                // check comes when i reaches 6.
                int nextBudgetCheck = i - 3;
                bool bOnBudget = true;
                while (i >= 0)
                {
                    if (i <= nextBudgetCheck)
                    {
                        if (budget.ElapsedMilliseconds() > budgetMillis)
                        {
                            bOnBudget = false;
                            break;
                        }
                        nextBudgetCheck -= 3;
                    }

                    SpawnJob spawn;
                    spawn = list[i];
                    // The job is removed before it runs, so a job that throws is not retried.
                    list.RemoveAt(i--);

                    switch (spawn.Type)
                    {
                        case SpawnJobType.Individual:
                            // Disposed entities and entities that already have a GameObject are
                            // skipped.
                            if ((spawn.Entity.Flags & EntityFlags.Disposed) == 0 && spawn.Entity.GO == null)
                            {
                                try
                                {
                                    if (spawn.Entity is Unit)
                                    {
                                        // Setting nextBudgetCheck to the already-decremented i
                                        // forces a budget check before the next job, so at most
                                        // one unit is spawned past the budget.
                                        nextBudgetCheck = i;
                                        spawn.Entity.UAssignGO();
                                    }
                                    else
                                    {
                                        // A false result from SpawnStaticEntity is not acted on
                                        // here.
                                        SpawnStaticEntity(spawn, blockData, _terrainInfo);
                                    }
                                }
                                // catch to find randomly crashing entities
                                catch (System.Exception exc)
                                {
                                    UnityEngine.Debug.LogException(exc);
                                }
                            }
                            break;
                        case SpawnJobType.AllBlockEntitiesSpawned:
                            // Marker reached: every job stored above it in this block's list has
                            // now been popped.
                            allSpawned = true;
                            break;
                        default:
                            CDebug.UnhandledCase(spawn.Type);
                            break;
                    }
                }
                // Marks the block as spawned and raises OnBlockEntitiesSpawned only in the call
                // that popped the marker.
                if (allSpawned)
                {
                    blockData.InitialSpawnBatchprocessed = true;
                    OnBlockEntitiesSpawned.Invoke(blockData.Block);
                }
                return bOnBudget;
            }
        }

        /// <summary>
        /// Per-block entity state kept as TerrainBlock user data; created in OnBlockBuilt and reset
        /// in OnBlockToredown.
        /// </summary>
        public sealed class EntityBlockData
        {
            public TerrainBlock Block;
            public Transform BlockEntitiesParent;
            public bool InitialSpawnBatchprocessed;
            /// <summary>
            /// Pending spawn jobs, consumed from the end by the spawner.
            /// </summary>
            public readonly List<SpawnJob> SpawnList = new List<SpawnJob>();
        }

        /// <summary>
        /// Pooled background task that turns one block's terrain into entities. Setup retains the
        /// block and its TopBlock, and Execute runs on a task thread before queuing the generator
        /// back to the processor. IntegrateOnGameThread then publishes the results and releases
        /// both retains, after which the generator returns to the pool.
        /// </summary>
        private sealed class WorldBlockEntityGenerator : IntrusiveNodeBase<WorldBlockEntityGenerator>, ITask
        {
            private readonly WorldEngine _engine;
            private readonly EntityProcessor _processor;

            private TerrainBlock _terrainBlock;
            private WorldBlockData _worldBlock;

            /// <summary>
            /// Reused between runs and cleared at the start of each Execute.
            /// </summary>
            private List<GroundPoint> GroundSpawnPoints;
            private List<GroundPoint> CeilingSpawnPoints;

            private List<Entity> _entities;

            private List<EntitySpawn> Spawns;

            public WorldBlockEntityGenerator(EntityProcessor processor, WorldEngine engine)
            {
                GroundSpawnPoints = new List<GroundPoint>();
                CeilingSpawnPoints = new List<GroundPoint>();
                _entities = new List<Entity>();
                Spawns = new List<EntitySpawn>();

                _processor = processor;
                _engine = engine;
                _animalSpawns = null;
            }

            private List<AnimalBlockData> _animalSpawns;
            public void Setup(TerrainEngine.TerrainBlock block, WorldBlockData data, List<AnimalBlockData> animalSpawns)
            {
                _animalSpawns = animalSpawns;
                _terrainBlock = block;
                _worldBlock = data;
                // Both blocks stay retained until IntegrateOnGameThread. Execute reads this
                // block's voxels, and GenerateSpawnPoints reads the bottom chunk of the TopBlock.
                block.Retain(this);
                block.TopBlock.Retain(this);
            }

            /// <summary>
            /// Runs on the game thread, called from ProcessFinishedGenerators.
            /// </summary>
            public void IntegrateOnGameThread(TaskThread thread)
            {
                WorldData world = _worldBlock.World;
                var entities = _entities;
                for (int i = 0, n = entities.Count; i < n; ++i)
                {
                    entities[i].AddToWorld(world, null);
                }
                // Set even when Execute failed and produced no entities, so the block is not
                // generated again.
                _worldBlock.bGeneratedSpawnsProcessed = true;
                // If the block finished building while the task ran, OnBlockBuilt skipped queuing
                // because this flag was still false, so the spawn jobs are queued here. Otherwise
                // OnBlockBuilt does it later.
                if (_engine.IsBlockBuilt(_terrainBlock.Coordinates))
                {
                    var spawnList = _terrainBlock.GetUserData<EntityProcessor.EntityBlockData>(typeof(EntityProcessor.EntityBlockData)).SpawnList;
                    EnqueueBlockEntitiesToSpawn(thread, _worldBlock, spawnList);
                }

                _terrainBlock.Release(this);
                _terrainBlock.TopBlock.Release(this);
            }

            /// <summary>
            /// Ground points get BOTTOM-side spawns and ceiling points get TOP-side spawns, all in
            /// one Spawns list. Animals come from the world settings passed to Setup, not from
            /// terrain.
            /// </summary>
            void ITask.Execute(TaskThread thread)
            {
                try
                {
                    var biomeData = _terrainBlock.Voxels.GetCachedBiomeData(true, thread);
                    var caveBiomeData = _terrainBlock.Voxels.GetCachedCaveBiomeData();
                    int seed = _processor._seed;
                    var vToVType = _engine.Palette.VTypeToVoxelType;

                    GroundSpawnPoints.Clear();
                    CeilingSpawnPoints.Clear();
                    GenerateSpawnPoints(_terrainBlock, GroundSpawnPoints, CeilingSpawnPoints, vToVType);

                    Spawns.Clear();
                    GenerateEntitySpawns(_terrainBlock.Voxels, GroundSpawnPoints, biomeData, caveBiomeData, HeightSides.BOTTOM, Spawns, seed, vToVType);

                    GenerateEntitySpawns(_terrainBlock.Voxels, CeilingSpawnPoints, biomeData, caveBiomeData, HeightSides.TOP, Spawns, seed, vToVType);

                    _entities.Clear();
                    CreateEntities(Spawns, _terrainBlock, seed, _entities);
                    CreateAnimals(_animalSpawns, _terrainBlock, seed, _entities);
                }
                catch (Exception e)
                {
                    // Any exception discards the partial results. The generator is still handed
                    // back below, so its block retains get released and the block is marked
                    // processed.
                    UnityEngine.Debug.LogException(e);
                    _entities.Clear();
                }

                _processor.AddFinishedGenerator(this);
            }


            /// <summary>
            /// For each candidate point, makes a global roll and a biotope roll, then picks one
            /// valid spawn definition at random. A point yields at most one spawn.
            /// </summary>
            void GenerateEntitySpawns(TerrainDatas terrain, List<GroundPoint> grounds, PersistentBiomeData biomeData, PersistentCaveBiomeData caveBiomeData, HeightSides heightSide, List<EntitySpawn> spawnList, int seed, VoxelTypes[] vTypeToVoxelType)
            {
                int globalChance = _processor._globalGenerateChance;
                int globalChanceMax = _processor._globalGenerateChanceMax;
                float[] heights = biomeData.Heights;

                // optimizations for spawn checks
                byte previousVType = 0;
                VoxelTypes previousVoxelType = VoxelTypes.OPAQUE;

                // Seeded from the block coordinates' hash times the world seed, not from the
                // clock.
                var rng = new SFastRandom(terrain.Coordinates.GetHashCode() * seed);

                int y0 = terrain.WorldVoxel.y;
                int height = terrain.Information.VoxelCountZ;

                var possibleSpawns = new List<SpawnDefinition>();
                for (int i = 0, n = grounds.Count; i < n; i++)
                {
                    // Per-point global roll: the point is dropped when the chance is 0 or when
                    // randomIntAbs(max) exceeds the chance. With chance 30 and max 100, only draws
                    // up to 30 pass.
                    if (globalChance == 0 || rng.randomIntAbs(globalChanceMax) > globalChance)
                        continue;

                    var pos = grounds[i].Point;

                    var biome = 0;

                    // Index into the per-column heights array, whose rows are VoxelCountZ long.
                    var xz = pos.x * height + pos.z;
                    var yw = terrain.GetWorldVoxelY(pos.y);
                    var yGround = (int)heights[xz];
                    // Points no more than one voxel below the column's terrain height use the
                    // surface biome. Deeper points use the cave biome and are skipped where it is
                    // 0.
                    if (yw - yGround >= -1)
                        biome = biomeData.GetMainBiotopeFast(pos.x, pos.z);
                    else
                    {
                        biome = caveBiomeData.GetCaveBiotopeFast(pos.x, pos.y, pos.z);
                        if (biome == 0)
                            continue;
                    }

                    // Moves ground one voxel lower when the height's fraction is under 0.5: 12.3
                    // gives 11, 12.7 gives 12, and heights at or below 0 give 0. yDist is then the
                    // point's height above this ground.
                    if (yGround > 0)
                        yGround = heights[xz] - yGround < 0.5f ? yGround - 1 : yGround;
                    else
                        yGround = 0;

                    int yDist = yw - yGround;

                    var biotope = g.DB.GetBiotope(new AssetID(biome));

                    var bioChance = biotope.EntitySpawnChance;

                    // Second roll, using the biotope's own chance in the same form as the global
                    // roll.
                    if (bioChance.x == 0 || rng.randomIntAbs(bioChance.y) > bioChance.x)
                        continue;

                    var wx = terrain.GetWorldVoxelX(pos.x);
                    var wz = terrain.GetWorldVoxelZ(pos.z);
                    var yWorld = yw;

                    var groundVType = previousVType = grounds[i].VType;
                    var voxelType = previousVoxelType = vTypeToVoxelType[groundVType];

                    possibleSpawns.Clear();
                    foreach (SpawnDefinition spawn in biotope.EntityOccurences)
                    {
                        // IsValid receives the RNG by reference, so any draws it makes shift every
                        // later draw for this block.
                        if (spawn.IsValid(yWorld, yDist, wx, y0, wz, groundVType, ref rng, voxelType, heightSide))
                            possibleSpawns.Add(spawn);
                    }

                    if (possibleSpawns.Count == 0)
                        continue;

                    // One valid definition is chosen at random from those that passed.
                    var spawnDef = possibleSpawns[rng.randomIntAbs(possibleSpawns.Count)];

                    // A vertical offset range moves the point. The moved point must stay inside
                    // the block and land on a voxel whose type maps to 0, or the spawn is dropped.
                    if (spawnDef.YOffsetMinWithCheck < spawnDef.YOffsetMaxWithCheck)
                    {
                        if (spawnDef.YOffsetMinWithCheck != 0 || spawnDef.YOffsetMaxWithCheck != 0)
                        {
                            var mod = rng.Range(spawnDef.YOffsetMinWithCheck, spawnDef.YOffsetMaxWithCheck);
                            pos.y += mod;
                            if (pos.y < 0 || pos.y >= terrain.VoxelCountY)
                                continue;

                            if (vTypeToVoxelType[terrain.GetByte(pos.x, pos.y, pos.z)] != 0) // is not CSG free
                                continue;
                        }
                    }
                    GeneratedEntitySpawnData spawnData = default(GeneratedEntitySpawnData);
                    spawnData.Definition = spawnDef;
                    spawnData.Scale = 1f;
                    spawnData.RotationY = 0f;
                    // Scale 1 and no Y rotation here; CreateEntities adds the random yaw later.
                    spawnList.Add(new EntitySpawn() { Positon = pos, Data = spawnData });
                }
            }

            /// <summary>
            /// Scans each of the 128 × 128 columns of the block from the bottom voxel upward
            /// through its 8 chunks of 16 voxels. A full voxel followed by a non-full one yields a
            /// ground point at the full voxel; a non-full voxel followed by a full one yields a
            /// ceiling point at the full voxel. The column's top voxel is compared with the bottom
            /// voxel of TopBlock.
            /// </summary>
            static void GenerateSpawnPoints(TerrainBlock block, List<GroundPoint> outGroundSpawns, List<GroundPoint> outCeilingSpawns, VoxelTypes[] vTypeToVoxelType)
            {
                int i = 0;
                int k = 0;
                const int dx = 16 * 8;
                const int dz = 16 * 8;
                for (; i < dx; ++i)
                {
                    for (int j = 0; j < dz; ++j)
                    {
                        var chunkCoord = TerrainInformation.ChunkCoordFromVoxelCoord(i, 0, j);
                        var localCoord = TerrainInformation.ChunkLocalFromBlockLocalVoxel(i, 0, j);
                        int height = 0;

                        int chunkIndex = TerrainInformation.ChunkIdFromChunkCoord(chunkCoord.x, chunkCoord.y, chunkCoord.z);
                        ByteData[] chunkData = block.Voxels.GetChunkData(chunkIndex);
                        int voxelIndex = TerrainInformation.VoxelIdFromChunkLocalCoord(localCoord.x, localCoord.y, localCoord.z);


                        bool isGround = false;
                        byte vt = 0;
                        if (chunkData != null)
                        {
                            var v = chunkData[voxelIndex];
                            isGround = TerrainSurfaceUtility.GetInfo(v, vTypeToVoxelType).IsFull;
                            vt = v.Type;
                        }

                        // The bottom voxel was read above, so the walk continues at local y 1.
                        height++;
                        localCoord.y++;

                        while (chunkCoord.y < 8)
                        {
                            chunkIndex = TerrainInformation.ChunkIdFromChunkCoord(chunkCoord.x, chunkCoord.y, chunkCoord.z);
                            chunkData = block.Voxels.GetChunkData(chunkIndex);
                            // A chunk without data ends any ground run below it: the last full
                            // voxel becomes a ground point, and this chunk's voxels are not read.
                            if (chunkData == null)
                            {
                                if (isGround)
                                    outGroundSpawns.Add(new GroundPoint(i, height - 1, j, vt));
                                isGround = false;
                                vt = 0;
                                height = ((chunkCoord.y + 1) * 16) - 1;
                            }
                            else
                            {
                                // Voxel ids step by 16 per y level, so adding 16 moves one voxel
                                // up within the chunk.
                                voxelIndex = TerrainInformation.VoxelIdFromChunkLocalCoord(localCoord.x, localCoord.y, localCoord.z);
                                while (localCoord.y < 16)
                                {
                                    var voxelChunkData = chunkData[voxelIndex];
                                    bool sidesParticipate = TerrainSurfaceUtility.GetInfo(voxelChunkData, vTypeToVoxelType).IsFull;
                                    // A ground point is stored at height - 1 with the full voxel's
                                    // type; a ceiling point is stored at the current height with
                                    // the full voxel's type.
                                    if (isGround && !sidesParticipate)
                                        outGroundSpawns.Add(new GroundPoint(i, height - 1, j, vt));
                                    if (!isGround && sidesParticipate)
                                        outCeilingSpawns.Add(new GroundPoint(i, height, j, voxelChunkData.Type));
                                    isGround = sidesParticipate;
                                    vt = voxelChunkData.Type;

                                    voxelIndex += 16;
                                    localCoord.y++;
                                    height++;
                                }
                                localCoord.y = 0;
                            }
                            chunkCoord.y++;
                        }

                        // Checks the voxel directly above the column in TopBlock's bottom chunk;
                        // missing chunk data is replaced by a default ByteData.
                        chunkData = block.TopBlock.Voxels.GetChunkData(TerrainInformation.ChunkIdFromChunkCoord(chunkCoord.x, 0, chunkCoord.z));
                        var voxelData = chunkData != null ? chunkData[TerrainInformation.VoxelIdFromChunkLocalCoord(localCoord.x, 0, localCoord.z)] : new ByteData();
                        var bSolid = TerrainSurfaceUtility.GetInfo(voxelData, vTypeToVoxelType).IsFull;
                        if (isGround && !bSolid)
                            outGroundSpawns.Add(new GroundPoint(i, height - 1, j, vt));
                        k++;
                    }
                }
            }

            private static void CreateEntities(List<EntitySpawn> spawns, TerrainBlock block, int globalSeed, List<Entity> outEntities)
            {
                if (spawns.Count == 0)
                    return;
                // Seed mixes the world seed, the block coordinates and the first spawn's position
                // hash.
                int seed = globalSeed ^ block.Coordinates.x ^ block.Coordinates.y ^ block.Coordinates.z;
                int blockHash = seed ^ spawns[0].Positon.GetHashCode();
                SFastRandom rng = new SFastRandom(blockHash);

                for (int i = 0; i < spawns.Count; i++)
                {
                    var spawnData = spawns[i].Data;
                    var sp = spawns[i].Positon;
                    var spawnDef = spawnData.Definition;
                    var scale = spawnData.Scale;

                    // prepare transform and state
                    float x = rng.randomFloat() * 0.5f;
                    float z = rng.randomFloat() * 0.5f;
                    bool bottomSpawn = spawnDef.HeightSide == HeightSides.BOTTOM;

                    // The random x and z jitter is scaled by 0.75 before it offsets the surface
                    // position. The same x and z are then passed to SelectQuadrant by reference,
                    // which may change them.
                    var pos = TerrainSurfaceUtility.GetWorldPosition(block, sp, false) + new Vector3(x, 0f, z) * 0.75f;
                    Quaternion rot;
                    // With AlignToTerrain and a valid surface, the entity is tilted to a clamped
                    // ground normal and its height is snapped to the turf. Otherwise it stays
                    // upright. Every path adds a random yaw.
                    if (spawnDef.AlignToTerrain || spawnDef.AutoAlignToGround)
                    {
                        // random positions for x and z on grass blade
                        int quad = TerrainSurfaceUtility.SelectQuadrant(ref x, ref z);

                        float turfHeight;
                        Vector3 normal;
                        bool heightValid = TerrainSurfaceUtility.FindSurface(block, sp.x, sp.y,
                            sp.z, quad, x, z, out turfHeight, out normal, bottomSpawn, 2);
                        if (spawnDef.AlignToTerrain && heightValid)
                        {
                            // The clamp limit is AlignmentClamp times a random positive factor, so
                            // the tilt varies per entity.
                            normal = ClampNormal(normal, spawnDef.AlignmentClamp * rng.randomPosFloat());
                            // LookRotation aims the forward axis along the normal, negated for
                            // ceiling spawns, before the 90° X tilt and the random yaw are
                            // applied.
                            var norm = Quaternion.LookRotation(bottomSpawn ? normal : -normal);
                            rot = norm * Quaternion.Euler(90, spawnData.RotationY, 0);
                            rot *= Quaternion.AngleAxis(rng.Range(0, 360), Vector3.up);
                        }
                        else
                        {
                            rot = Quaternion.Euler(0, spawnData.RotationY, 0);
                            rot *= Quaternion.AngleAxis(rng.Range(0, 360), Vector3.up);
                        }
                        if (spawnDef.AlignToTerrain && heightValid)
                            pos.y = turfHeight;
                    }
                    else
                    {
                        rot = Quaternion.Euler(0, spawnData.RotationY, 0);
                        rot *= Quaternion.AngleAxis(rng.Range(0, 360), Vector3.up);
                    }

                    // assign final properties and create entity
                    pos.y += spawnDef.YOffset;
                    // CreateEntity receives the same RNG by reference, continuing this block's
                    // sequence.
                    Entity e = spawnDef.CreateEntity(ref rng, pos, rot, scale, block.GetWorldVoxel(sp));

                    outEntities.Add(e);
                }
            }

            /// <summary>
            /// Places each animal at its stored x and z, with y taken from the terrain height and
            /// rotation from its stored Euler angles. Every animal uses the Beige colour; only the
            /// prefab index is randomized, from the prototype's WorldPrefabs.
            /// </summary>
            private static void CreateAnimals(List<AnimalBlockData> spawns, TerrainBlock block, int globalSeed, List<Entity> outEntities)
            {
                if (spawns == null || spawns.Count == 0)
                    return;
                var variant = new EntityVariantDescriptor(0, ETextureColors.Beige);
                var coord = block.Coordinates;
                int seed = globalSeed ^ coord.x ^ coord.y ^ coord.z ^ spawns[0].position.GetHashCode();
                SFastRandom rng = new SFastRandom(seed);
                for (int i = 0; i < spawns.Count; i++)
                {
                    var spawn = spawns[i];
                    var pos = new Vector3(spawn.position.x, TerrainSurfaceUtility.GetHeight(block, spawn.position).y, spawn.position.z);
                    AnimalPrototype prototype = g.DB.GetEntity(spawn.id) as AnimalPrototype;
                    variant._prefabIndex = (short)rng.Range(0, prototype.WorldPrefabs.Length);
                    Animal animal = Animal.Create(spawn.id, pos, Quaternion.Euler(spawn.eulerRotation), variant);
                    outEntities.Add(animal);
                }
            }

            /// <summary>
            /// Clamps x and z into [-clamp, clamp] and rebuilds y from them. Example: (0.8, 0.2,
            /// 0.1) with clamp 0.3 gives x 0.3, z 0.1 and y = 1 - 0.15 - 0.05 = 0.8. The result is
            /// not normalized.
            /// </summary>
            public static Vector3 ClampNormal(Vector3 normal, float clamp)
            {
                if (normal.x > clamp)
                    normal.x = clamp;
                else if (normal.x < -clamp)
                    normal.x = -clamp;

                if (normal.z > clamp)
                    normal.z = clamp;
                else if (normal.z < -clamp)
                    normal.z = -clamp;

                normal.y = 1f - (Mathf.Abs(normal.x) * 0.5f) - (Mathf.Abs(normal.z) * 0.5f);
                return normal;
            }

            /// <summary>
            /// Block-local x, y, z and voxel type, one byte each. GenerateSpawnPoints only produces
            /// coordinates from 0 to 127, which fit.
            /// </summary>
            struct GroundPoint
            {
                private byte _x, _y, _z, _vtype;

                public GroundPoint(int x, int y, int z, byte vtype)
                {
                    _x = (byte)x;
                    _y = (byte)y;
                    _z = (byte)z;
                    _vtype = vtype;
                }

                public VectorI3 Point { get { return new VectorI3(_x, _y, _z); } }

                public byte VType { get { return _vtype; } }
            }

            struct EntitySpawn
            {
                public VectorI3 Positon;
                public GeneratedEntitySpawnData Data;
            }
        }

        public struct EntityChunkData
        {
            public Transform ChunkEntityGroup;
        }

        /// <summary>
        /// Idle generators: one is popped per generated block build and pushed back after
        /// integration.
        /// </summary>
        readonly Stack<WorldBlockEntityGenerator> _generatorPool = new Stack<WorldBlockEntityGenerator>(64);
        SyncedIntrusiveQueueStruct<WorldBlockEntityGenerator> _finishedGenerators;  // generators moved to main thread for integration
        List<WorldBlockEntityGenerator> _generatorsToIntegrate = new List<WorldBlockEntityGenerator>(64);  // stack of generators to integrate

        /// <summary>
        /// Publish generated entities to the game.
        /// </summary>
        private void ProcessFinishedGenerators()
        {
            // The synchronized queue is emptied only when the local list is empty, so its lock is
            // taken once per batch instead of on every update.
            if (_generatorsToIntegrate.Count == 0)
            {
                // Grab data from queue, expensive mutex operation
                for (WorldBlockEntityGenerator stolen = _finishedGenerators.StealContent();
                        stolen != null;
                        stolen = stolen._nextNode)
                {
                    _generatorsToIntegrate.Add(stolen);
                }
            }

            if (_generatorsToIntegrate.Count > 0)
            {
                // Integrates one generator per call, taken from the end of the list. Its results
                // must be published before it goes back to the pool, because the next Setup
                // overwrites its fields.
                var oldest = _generatorsToIntegrate.Back();
                _generatorsToIntegrate.PopBack();
                oldest.IntegrateOnGameThread(GameTaskThread.Instance);
                _generatorPool.Push(oldest);
            }
        }


        /// <summary>
        /// Called at the end of Execute on the task thread; the synchronized queue hands the
        /// generator over to the game thread.
        /// </summary>
        private void AddFinishedGenerator(WorldBlockEntityGenerator generator)
        {
            _finishedGenerators.Enqueue(generator);
        }

        /// <summary>
        /// Adds an AllBlockEntitiesSpawned marker, then the block's stored entities as spawn jobs.
        /// The spawner pops from the end, so the marker is consumed after the entities and signals
        /// that the block has finished spawning.
        /// </summary>
        public static void EnqueueBlockEntitiesToSpawn(TaskThread thread, WorldBlockData data, List<SpawnJob> list)
        {
            list.Add(new SpawnJob() { Type = SpawnJobType.AllBlockEntitiesSpawned });

            if (g.IsMaster)
            {
                // make sure that units will be the last spawned entities and fall into a localized container 

                // allocate
                list.Capacity = data._entities.Count + 1;
                // The master path rewrites the list's backing array directly, setting its length
                // to the entity count + 1. It expects the list to start empty so that the marker
                // sits in slot 0.
                var spawnArray = list.GetData();
                ListUtility.SetData(list, spawnArray, data._entities.Count + 1);

                // Units are packed from slot 1 upward, ahead of the non-units.
                int unitIdx = 1; // AllSpawned gets inserted first
                int nonUnitIdx = 1;


                var it = data._entities.GetEnumerator();
                while (it.MoveNext())
                {
                    var entity = it.Current.Value;
                    // Each entity is written at the growing end, and a unit is then swapped down
                    // to just after the previous units. For entities A, unit U, B the array
                    // becomes [marker, U, A, B], which pops as B, A, U, then the marker, so units
                    // spawn last.
                    spawnArray[nonUnitIdx] = new SpawnJob()
                    {
                        Entity = it.Current.Value,
                    };
                    if (entity is Unit)
                    {
                        Swapper.Swap(ref spawnArray[unitIdx], ref spawnArray[nonUnitIdx]);
                        unitIdx++;
                    }

                    nonUnitIdx++;
                }
            }
            else
            {
                // Other peers skip units entirely and append jobs after the marker, which still
                // pops last.
                foreach (var entity in data._entities)
                {
                    if (entity.Value is Unit)
                        continue;
                    list.Add(new SpawnJob() { Entity = entity.Value });
                }
            }
        }
    }
}
