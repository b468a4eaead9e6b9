/*
 * Merges the static meshes of eligible placed entities into per-chunk combined meshes, and splits
 * them apart again when entities move, disappear or must be handled one by one. Initialize scans
 * the prototype database once and builds descriptors that hold LOD0, LOD1 and a shared material
 * index. World and visibility events then drop entities into per-chunk buckets. LateUpdate works
 * through queued blocks, at most five chunk buckets per frame, and groups each bucket by material
 * and vertex budget into combined meshes whose ids live in a fixed table. _entityState records for
 * each entity whether it is bucketed, combined or dissolved, and it must stay in step with the
 * buckets and the mesh table.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;
using UnityEngine.Serialization;

namespace ylands {

    /// <summary>
    /// Initialize must run before CombineAll or any combining, since it sets _engine and builds the
    /// descriptor and material tables those paths read.
    /// </summary>
    public class CombinedMeshManager : MonoBehaviour {

        public const string CombineMeshRootGOName = "CombineRoot";
        /// <summary>
        /// Size of the combined-mesh table; ids run from 1 to 4095 because AllocateCombinedMeshId
        /// wraps back to 1 and never claims slot 0.
        /// </summary>
        private const int kMaxCombinedMeshes = 4096;
        /// <summary>
        /// Held in a static field so every material sort reuses one delegate; orders entries by
        /// ascending material index so CombineIntoMeshes can cut them into single-material runs.
        /// </summary>
        static readonly Comparison<CombineEntry> CompareByMaterialIndex = (a, b) => a.MaterialIndex.CompareTo(b.MaterialIndex);

        /// <summary>
        /// Result of ValidateForCombining; each value past Ok names the first check a prefab
        /// failed.
        /// </summary>
        public enum CombineValidity {
            Ok,
            MissingRenderer,
            MissingLodGroup,
            Only1Lod,
            Lod1IsLod0,
            LodVertexCount,
            LodLocation,
            MaterialMismatch
        }

        /// <summary>
        /// Per-entity record keyed by entity uid. What Data means depends on State: the packed
        /// chunk ref for Bucketed, the combined-mesh id for Combined, and -1 for Dissolved.
        /// </summary>
        private struct EntityState {
            public CombineState State;
            public int Data;

            public void Set(CombineState state, int data) {
                State = state;
                Data = data;
            }
        }

        private struct ChunkCombineData {
            public List<CombineEntry> Entries; //entries not bagged in meshes yet

            /// <summary>
            /// Linear search by entity; returns -1 when the entity isn't in this chunk's list.
            /// </summary>
            public int GetEntryIndex(Entity entity) {
                int entryIndex = -1;
                for (int i = 0; i < Entries.Count; ++i) {
                    if (Entries[i].Entity == entity) {
                        entryIndex = i;
                        break;
                    }
                }
                return entryIndex;
            }
        }
        
        /// <summary>
        /// Bucketed entries wait in a chunk list for LateUpdate; Combined entities are hidden and
        /// drawn by a merged mesh; Dissolved entities are held in _dissolvedEntities until
        /// RecombineDissolved.
        /// </summary>
        private enum CombineState : uint {
            Bucketed,
            Dissolved, 
            Combined
        }

        /// <summary>
        /// Built once per combinable prefab/prototype pair. Lod1 falls back to Lod0 when the prefab
        /// has no second LOD, so it is set for every stored descriptor; MaterialIndex indexes
        /// _combineMaterials.
        /// </summary>
        private struct CombineDescriptor {
            public Mesh Lod0;
            public Mesh Lod1;
            public int MaterialIndex;
            public int Lod0VertexCount;
        }

        /// <summary>
        /// Bucket item for one entity. DescriptorEntry is the slot index returned by
        /// _combineDescriptors.Find and is read back directly through its Entries array when meshes
        /// are built; the ushort counts fit because descriptors are capped at 2500 vertices.
        /// </summary>
        private struct CombineEntry {
            public Entity Entity;
            public int DescriptorEntry;
            public ushort MaterialIndex;
            public ushort VertexCount;
        }

        /// <summary>
        /// Slot in the combined-mesh table. A BlockUid of 0 marks a free slot, which is why
        /// FreeCombinedMeshId resets the whole struct to default.
        /// </summary>
        private struct CombinedMeshData {
            public Transform CombineRoot;
            public ushort BlockUid;
        }

        /// <summary>
        /// Buckets keyed by packed TerrainChunkRef, from which BlockId and ChunkId are recovered
        /// when blocks are drained or cleared.
        /// </summary>
        private readonly IntMap<ChunkCombineData> _chunkData = new IntMap<ChunkCombineData>(256);
        private readonly IntMap<EntityState>      _entityState = new IntMap<EntityState>(1024);
        private readonly CombinedMeshData[]       _combinedMeshes = new CombinedMeshData[kMaxCombinedMeshes];
        /// <summary>
        /// Ids of occupied slots in _combinedMeshes, so per-block clearing walks only live meshes
        /// rather than the whole 4096-entry table.
        /// </summary>
        private readonly IntSet                   _activeCombineMeshIds = new IntSet(64);
        private IntMap<CombineDescriptor> _combineDescriptors;
        private Material[]               _combineMaterials;
        /// <summary>
        /// Mesh ids whose entity set changed; RefreshMeshes tears these down and rebuckets their
        /// entities at the start of each LateUpdate.
        /// </summary>
        private readonly IntSet                   _combinedMeshesToRefresh = new IntSet(64);
        private int                      _nextId = 1;
        /// <summary>
        /// Scratch set reused by DissolveContainingMeshes, so each combined mesh is broken up once
        /// even when several listed entities share it.
        /// </summary>
        private readonly IntSet                   _scratchMeshesToBreakup = new IntSet(16);
        private readonly List<Entity>             _dissolvedEntities = new List<Entity>();
        /// <summary>
        /// Block coordinates whose buckets still wait to be combined; LateUpdate takes from it in
        /// whatever order the HashSet enumerates.
        /// </summary>
        private HashSet<VectorI3>        _blocksToCombineRemains = new HashSet<VectorI3>();
        private WorldEngine              _engine;
        /// <summary>
        /// Number of upcoming LateUpdate calls that skip combining; each RecombineDissolved call
        /// adds one.
        /// </summary>
        private int                      _nSkipCombineFrames;


        /// <summary>
        /// True only for an entity currently merged into a combined mesh; bucketed, dissolved and
        /// unknown entities give false.
        /// </summary>
        public bool IsCombined(Entity entity) {
            EntityState entityState;
            return _entityState.TryGetValue((int)entity.Uid.Value, out entityState) && entityState.State == CombineState.Combined;
        }

        /// <summary>
        /// Hooks world, engine and visibility events. Torn-down blocks are cleared without
        /// reparenting, while blocks going invisible are cleared with entities moved back out of
        /// their combine roots and the roots destroyed.
        /// </summary>
        public void Initialize(WorldData world, WorldEngine engine, WorldVisibility visibility) {
            world.OnEntityGoRemoved += RemoveCombinedEntity;
            world.OnEntityMoved += (entity, pos) => OnEntityTransformChanged(entity);
            world.OnEntityRotated += OnEntityTransformChanged;

            engine.UserLogic.OnBlockTornDown += block => ClearBlockCombineData(block, false);
            engine.GetEntityProcessor().OnBlockEntitiesSpawned += block => _blocksToCombineRemains.Add(block.Coordinates);

            // A newly visible block is queued only once its initial spawn batch has been
            // processed; until then it is left to the OnBlockEntitiesSpawned handler above.
            visibility.OnBlockBecameVisible += block => {
                EntityProcessor.EntityBlockData entityBlockData = block.GetUserData<EntityProcessor.EntityBlockData>(typeof (EntityProcessor.EntityBlockData));
                if (entityBlockData.InitialSpawnBatchprocessed) {
                    _blocksToCombineRemains.Add(block.Coordinates);
                }
            };
            visibility.OnEntityVisibilityChanged += OnEntityVisibilityChanged;
            visibility.OnBlockBecameInvisible += block => ClearBlockCombineData(block, true);

            _engine = engine;
            InitializeCombineDescriptors(world.DB);
        }

        /// <summary>
        /// Queues every block that has at least one non-empty chunk bucket; the combining itself
        /// still happens a few chunks per frame in LateUpdate.
        /// </summary>
        public void CombineAll() {
            IntMap<ChunkCombineData>.Iterator iter = _chunkData.GetIterator();
            while (iter.IsValid) {
                if (iter.Value.Entries.Count > 0) {
                    _blocksToCombineRemains.Add(_engine.GetBlockFromUid(new TerrainChunkRef(iter.Key).BlockId).Coordinates);
                }
                iter.Next();
            }
        }

        /// <summary>
        /// Only queues the block; its buckets are combined later in LateUpdate.
        /// </summary>
        public void CombineMeshesInBlock(TerrainBlock block) {
            _blocksToCombineRemains.Add(block.Coordinates);
        }

        /// <summary>
        /// Takes the given entities out of combining so they can be handled one by one. A bucketed
        /// entity leaves its bucket; a combined one causes its whole combined mesh to be broken up,
        /// releasing every entity in it. Entities with a non-null Storage are skipped, as in
        /// AddEntityToCombine and RemoveCombinedEntity.
        /// </summary>
        public void DissolveContainingMeshes(List<Entity> entities) {
            _scratchMeshesToBreakup.Clear();
            for (int i = 0; i < entities.Count; ++i) {
                if (entities[i].Storage != null) {
                    continue;
                }
                int entry = _entityState.Find((int)entities[i].Uid.Value);
                // Find results above zero are treated as found.
                if (entry > 0) {
                    EntityState state = _entityState.Entries[entry].Value;
                    if (state.State == CombineState.Combined) {
                        _scratchMeshesToBreakup.Add(state.Data);
                    } else if (state.State == CombineState.Bucketed) {
                        List<CombineEntry> bucket = _chunkData[state.Data].Entries;
                        for (int j = 0; j < bucket.Count; ++j) {
                            if (bucket[j].Entity == entities[i]) {
                                bucket.RemoveAtViaEndSwap(j);
                                break;
                            }
                        }
                        // The state is changed in place through Entries so the map slot is reused;
                        // Data -1 records that no chunk or mesh holds the entity.
                        _entityState.Entries[entry].Value.Set(CombineState.Dissolved, -1);
                        _dissolvedEntities.Add(entities[i]);
                    }
                }
            }

            // Second pass over each affected mesh: every child with a CEntityScript moves to the
            // root's parent, gets its own renderers back and joins the dissolved list, then the
            // merged meshes, the root object and the id slot are released.
            foreach (var i in _scratchMeshesToBreakup) {
                Transform root = _combinedMeshes[i].CombineRoot;

                // Walks children backwards because reparenting removes each child from root, which
                // would shift later indices in a forward loop.
                for (int j = root.childCount - 1; j >= 0; --j) {
                    Transform child = root.GetChild(j);
                    CEntityScript script = child.GetComponent<CEntityScript>();
                    if (script) {
                        Entity entity = script.Entity;
                        child.parent = root.parent;
                        DecombineEntity(entity);
                        int entry = _entityState.Find((int)entity.Uid.Value);
                        _entityState.Entries[entry].Value.Set(CombineState.Dissolved, -1);
                        _dissolvedEntities.Add(entity);
                    }
                }

                DestroyMeshResources(root);
                Destroy(root.gameObject);
                FreeCombinedMeshId(i);
            }
        }

        /// <summary>
        /// Rebuckets dissolved entities whose resident block is present and whose position maps to
        /// a valid chunk, and queues that block for combining; the rest stay in the list for a
        /// later call. Combining is then held off for one more LateUpdate.
        /// </summary>
        public void RecombineDissolved() {
            CombineEntry entry = new CombineEntry();
            int listIndex = 0;
            while (listIndex < _dissolvedEntities.Count) {
                Entity entity = _dissolvedEntities[listIndex];
                TerrainBlock block = entity.ResidentTerrainBlock;
                if (block != null) {
                    VectorI3 voxelIndex = block.GetVoxelFromWorldPosition(entity.Position);
                    TerrainChunk chunk = block.GetSafeChunkFromVoxel(voxelIndex.x, voxelIndex.y, voxelIndex.z);
                    if (chunk.IsValid) {
                        MakeCombineEntry(entity, ref entry);
                        BucketEntry(chunk, entry);
                        // listIndex isn't advanced after a removal, so whichever element now sits
                        // at that index is checked next.
                        _dissolvedEntities.RemoveAtViaEndSwap(listIndex);
                        _blocksToCombineRemains.Add(block.Coordinates);
                        continue;
                    }
                }
                ++listIndex;
            }
            ++_nSkipCombineFrames;
        }

        /// <summary>
        /// Scans every prototype once and builds a descriptor for each world prefab that passes
        /// both ShouldBeCombinable checks, has a MeshFilter and has at most 2500 LOD0 vertices.
        /// Materials are deduplicated by reference: prefabs using materials A, B, A get indices 0,
        /// 1, 0 and _combineMaterials becomes [A, B].
        /// </summary>
        private void InitializeCombineDescriptors(DataSource db) {
            _combineDescriptors = new IntMap<CombineDescriptor>(1024);
            List<Material> materials = new List<Material>(6);
            foreach (EntityPrototype proto in db.Entities) {
                if (!ShouldBeCombinable(proto)) {
                    continue;
                }
                for (int i = 0; i < proto.WorldPrefabs.Length; ++i) {
                    GameObject representativeGo = proto.WorldPrefabs[i].Prefab;
                    if (!ShouldBeCombinable(representativeGo)) {
                        continue;
                    }

                    CombineDescriptor descriptor = new CombineDescriptor();
                    Material material = null;
                    MeshFilter meshFilter = representativeGo.GetComponent<MeshFilter>();
                    if (!meshFilter) {
                        Debug.LogErrorFormat("Expected meshfilter component on {0}", proto.WorldPrefabs[i].Name);
                        continue;
                    }
                    descriptor.Lod0 = meshFilter.sharedMesh;
                    // Caps each prefab at 2500 vertices, so at least 26 entities fit under the
                    // 65534-vertex budget of one combined mesh (26 × 2500 = 65000), and the count
                    // fits the ushort in CombineEntry.
                    if (descriptor.Lod0.vertexCount > 2500) {
                        continue;
                    }
                    descriptor.Lod0VertexCount = descriptor.Lod0.vertexCount;
                    material = representativeGo.GetComponent<Renderer>().sharedMaterial;

                    LODGroup lodGroup = representativeGo.GetComponent<LODGroup>();
                    if (lodGroup) {
                        LOD[] lods = lodGroup.GetLODs();
                        if (lods.Length > 1) {
                            // LOD1 comes from the first renderer of the second LOD level; with no
                            // LODGroup or only one level, Lod1 stays null and is replaced by Lod0
                            // below.
                            Renderer lod1Renderer = lods[1].renderers[0];
                            MeshFilter lod1Filter = lod1Renderer.GetComponent<MeshFilter>();
                            descriptor.Lod1 = lod1Filter.sharedMesh;
                        }
                    }
                    if(descriptor.Lod1 == null) {
                        descriptor.Lod1 = descriptor.Lod0;
                    }
                    descriptor.MaterialIndex = -1;
                    for (int j = 0; j < materials.Count; ++j) {
                        if (materials[j] == material) {
                            descriptor.MaterialIndex = j;
                            break;
                        }
                    }
                    if (descriptor.MaterialIndex == -1) {
                        descriptor.MaterialIndex = materials.Count;
                        materials.Add(material);
                    }
                    // Keyed by prefab and prototype together, since one prototype can have several
                    // world prefabs with different meshes.
                    _combineDescriptors[GetDescriptorKey(proto.WorldPrefabs[i], proto)] = descriptor;
                }
            }
            _combineDescriptors.OptimizeForLookup();
            _combineMaterials = materials.ToArray();
        }

        /// <summary>
        /// Logs the bucket size of every chunk with its block coordinates and chunk id, then the
        /// grand total.
        /// </summary>
        private void DebugLogBucketedEntries() {
            int total = 0;
            foreach (var data in _chunkData) {
                TerrainChunkRef chunk = new TerrainChunkRef(data.Key);
                Debug.LogFormat("{0} in {1}/{2}", data.Value.Entries.Count, _engine.GetBlockFromUid(chunk.BlockId).Coordinates, chunk.ChunkId);
                total += data.Value.Entries.Count;
            }
            Debug.LogFormat("{0} total", total);
        }

        /// <summary>
        /// Drops an entity from whatever combine stage holds it. A combined entity gets its
        /// renderers back and its mesh is queued for rebuild; a bucketed one is removed from its
        /// chunk list; a dissolved one leaves the dissolved list. Its state entry is then removed.
        /// </summary>
        private void RemoveCombinedEntity(Entity entity) {
            if (entity.Storage != null) {
                return;
            }
            int entry = _entityState.Find((int)entity.Uid.Value);
            if (entry > 0) {
                EntityState state = _entityState.Entries[entry].Value;
                if (state.State == CombineState.Combined) {
                    DecombineEntity(entity);
                    // The mesh is not rebuilt here; RefreshMeshes does that on the next
                    // LateUpdate, reparenting and rebucketing the children still under its root.
                    _combinedMeshesToRefresh.Add(state.Data);
                } else if (state.State == CombineState.Bucketed) {
                    int data = _chunkData.Find(state.Data);
                    int entryIndex = _chunkData.Entries[data].Value.GetEntryIndex(entity);
                    RemoveChunkEntry(ref _chunkData.Entries[data].Value, entryIndex);

                } else if (state.State == CombineState.Dissolved) {
                    _dissolvedEntities.Remove(entity);
                }
                _entityState.RemoveEntryAndNext(entry);
            }
        }

        /// <summary>
        /// Reacts to a moved or rotated entity. A combined entity queues its mesh for refresh, and
        /// RefreshMeshes later rebuckets it by its new position. A bucketed entity moves to another
        /// bucket only when its new position falls in a different chunk; if that chunk is invalid,
        /// the entity leaves combining altogether.
        /// </summary>
        private void OnEntityTransformChanged(Entity entity) {
            int entry = _entityState.Find((int)entity.Uid.Value);
            if (entry > 0) {
                EntityState state = _entityState.Entries[entry].Value;
                if (state.State == CombineState.Combined) {
                    DecombineEntity(entity);
                    _combinedMeshesToRefresh.Add(state.Data);
                } else if (state.State == CombineState.Bucketed) {
                    TerrainBlock block = entity.StorageBlock.TerrainBlock;
                    VectorI3 voxelIndex = block.GetVoxelFromWorldPosition(entity.Position);
                    TerrainChunk newChunk = block.GetSafeChunkFromVoxel(voxelIndex.x, voxelIndex.y, voxelIndex.z);
                    // Chunks are compared through the packed ref, the same value stored as Data
                    // for Bucketed entities.
                    if (newChunk.Ref.Packed != state.Data) {
                        int data = _chunkData.Find(state.Data);
                        int entryIndex = _chunkData.Entries[data].Value.GetEntryIndex(entity);
                        // The entry is copied out before removal so that the same entry, with its
                        // descriptor index, can be rebucketed.
                        CombineEntry combineEntry = _chunkData.Entries[data].Value.Entries[entryIndex];
                        RemoveChunkEntry(ref _chunkData.Entries[data].Value, entryIndex);
                        if (newChunk.IsValid) {
                            BucketEntry(newChunk, combineEntry);
                        } else {
                            _entityState.RemoveEntryAndNext(entry);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Visible entities are offered for combining; hidden ones are removed from every combine
        /// stage.
        /// </summary>
        private void OnEntityVisibilityChanged(YuidMap<EntityVisibilityChangeEvent> changes) {
            foreach (var change in changes) {
                if (change.Value.Visibile) {
                    AddEntityToCombine(change.Value.Entity);
                } else {
                    RemoveCombinedEntity(change.Value.Entity);
                }
            }
        }

        /// <summary>
        /// Only entities without Storage whose prefab/prototype pair has a descriptor and whose
        /// position maps to a valid chunk of the resident block get bucketed; all others are
        /// ignored.
        /// </summary>
        private void AddEntityToCombine(Entity entity) {
            if (entity.Storage != null) {
                return;
            }
            CombineEntry entry = new CombineEntry();
            if (MakeCombineEntry(entity, ref entry)) {
                TerrainBlock block = entity.ResidentTerrainBlock;
                VectorI3 voxelIndex = block.GetVoxelFromWorldPosition(entity.Position);
                TerrainChunk chunk = block.GetSafeChunkFromVoxel(voxelIndex.x, voxelIndex.y, voxelIndex.z);
                if (chunk.IsValid) {
                    BucketEntry(chunk, entry);
                }
            }
        }

        /// <summary>
        /// Appends the entry to its chunk's bucket and records the entity as Bucketed, with the
        /// packed chunk ref as Data.
        /// </summary>
        private void BucketEntry(TerrainChunk chunk, CombineEntry entry) {
            TerrainChunkRef chunkRef = chunk.Ref;
            int chunkData = _chunkData.FindOrCreateDefault(chunkRef.Packed);
            List<CombineEntry> bucket = _chunkData.Entries[chunkData].Value.Entries;
            // A chunk slot whose list is still null gets one here, with room for 128 entries.
            if (bucket == null) {
                bucket = _chunkData.Entries[chunkData].Value.Entries = new List<CombineEntry>(128);
            }
            bucket.Add(entry);
            _entityState[(int)entry.Entity.Uid.Value] = new EntityState {
                State = CombineState.Bucketed,
                Data = chunkRef.Packed
            };
        }

        /// <summary>
        /// Runs pending refreshes every frame, skipped frames included, then combines at most five
        /// chunk buckets per frame across the queued blocks. Example: a block with 7 chunk buckets
        /// combines 5 and returns, stays queued, combines the last 2 next frame, and is dropped on
        /// the following pass, which finds no buckets for it.
        /// </summary>
        private void LateUpdate() {
            RefreshMeshes();

            if (_nSkipCombineFrames > 0) {
                _nSkipCombineFrames--;
                return;
            }

            int localEntities = 5;
            // localEntities is decremented once per chunk bucket combined, not once per entity.
            while (_blocksToCombineRemains.Count > 0 && localEntities > 0) {
                var iter = _blocksToCombineRemains.GetEnumerator();
                // Takes whichever coordinate the set enumerates first; the set isn't changed
                // between creating the enumerator and this read.
                iter.MoveNext();
                VectorI3 blockCoords = iter.Current;
                TerrainBlock block = _engine.GetBlockFromCoordinates(blockCoords);
                // Coordinates whose block no longer exists are dropped without using up budget.
                if (block == null) {
                    _blocksToCombineRemains.Remove(blockCoords);
                    continue;
                }
                
                int beforeCount = localEntities;
                ushort blockUid = block.UID;
                IntMap<ChunkCombineData>.Iterator chunkIter = _chunkData.GetIterator();
                while (chunkIter.IsValid) {
                    TerrainChunkRef chunkRef = new TerrainChunkRef(chunkIter.Key);
                    if (chunkRef.BlockId == blockUid) {
                        ChunkCombineData data = chunkIter.Value;

                        CombineIntoMeshes(new TerrainChunk(block, chunkRef.ChunkId), data.Entries);
                        // The bucket leaves _chunkData once combined, so entries live in buckets
                        // only until they are merged; later removals go through the Combined state
                        // instead.
                        chunkIter.RemoveAndNext();
                        if(--localEntities == 0) {
                            return;
                        }
                        continue;
                    }
                    chunkIter.Next();
                }
                // A pass that combined nothing means the block has no buckets left, so it leaves
                // the queue; a pass that did combine keeps the block queued for one more check.
                if (beforeCount == localEntities) {
                    _blocksToCombineRemains.Remove(blockCoords);
                }
            }
        }

        /// <summary>
        /// Forgets all combine data for a block: its buckets and their entity states, then every
        /// combined mesh tagged with its uid. Entities in those meshes get their renderers and
        /// LODGroup back. With reparent true they also move to the root's parent and the root
        /// object is destroyed; with false only the merged Mesh assets are destroyed, and the root
        /// stays with its children.
        /// </summary>
        private void ClearBlockCombineData(TerrainBlock block, bool reparent) {
            ushort blockUid = block.UID;
            IntMap<ChunkCombineData>.Iterator iter = _chunkData.GetIterator();
            while (iter.IsValid) {
                TerrainChunkRef chunkRef = new TerrainChunkRef(iter.Key);
                if (chunkRef.BlockId == blockUid) {
                    List<CombineEntry> entries = iter.Value.Entries;
                    for (int i = 0; i < entries.Count; ++i) {
                        // Bucketed entities still show their own renderers, so only their state
                        // needs dropping.
                        _entityState.Remove(((int)entries[i].Entity.Uid.Value));
                    }
                    iter.RemoveAndNext();
                    continue;
                }
                iter.Next();
            }

            foreach (var id in _activeCombineMeshIds) {
                CombinedMeshData data = _combinedMeshes[id];
                if (data.BlockUid == blockUid) {
                    Transform root = data.CombineRoot;
                    for (int i = root.childCount - 1; i >= 0; --i) {
                        Transform child = root.GetChild(i);
                        CEntityScript script = child.GetComponent<CEntityScript>();
                        if (script && script.Entity != null) {
                            Entity entity = script.Entity;
                            DecombineEntity(entity);
                            _entityState.Remove((int) entity.Uid.Value);

                            if (reparent) {
                                child.parent = root.parent;
                            }
                        }
                    }
                    DestroyMeshResources(root);
                    if (reparent) {
                        Destroy(root.gameObject);
                    }
                    // Frees the slot and also takes it out of the refresh queue, so a pending
                    // refresh won't reach this id.
                    FreeCombinedMeshId(id);
                }
            }

        }

        /// <summary>
        /// Called from RefreshMeshes before the mesh assets and root are destroyed.
        /// </summary>
        private void FireMeshDestroyed(Transform root) {
            if (g.IsScenarioEditorMode) {
                g.Editor.OnBuildingMeshBeingDestroyed(root.gameObject);
            }
        }

        /// <summary>
        /// Called after a new root has its mesh container set up.
        /// </summary>
        private void FireCombinedMeshCreated(Transform root) {
            if (g.IsScenarioEditorMode) {
                g.Editor.OnBuildingMeshCreated(root.gameObject);
            }            
        }

        /// <summary>
        /// Rebuilds each queued mesh: every child entity is restored and moved to the root's
        /// parent, the merged meshes and root are destroyed, and the id is freed. The freed
        /// entities are then rebucketed by their current position; they are combined again only
        /// once their block is queued in _blocksToCombineRemains.
        /// </summary>
        private void RefreshMeshes() {
            if (_combinedMeshesToRefresh.Count == 0) {
                return;
            }
            // The shared list is emptied again at the end so it holds no entities between calls.
            List<Entity> uncombinedEntities = StaticListInstance<Entity>.ClearAndGet();
            foreach (var id in _combinedMeshesToRefresh) {
                CombinedMeshData data = _combinedMeshes[id];
                Transform root = data.CombineRoot;
                // A destroyed root tests false, so in that case only its id slot is freed.
                if (root) {
                    Transform rootP = root.parent;
                    for (int i = root.childCount - 1; i >= 0; --i) {
                        Transform child = root.GetChild(i);
                        CEntityScript script = child.GetComponent<CEntityScript>();
                        if (script && script.Entity != null) {
                            Entity entity = script.Entity;
                            DecombineEntity(entity);
                            uncombinedEntities.Add(entity);
                            child.parent = rootP;
                        }
                    }

                    FireMeshDestroyed(root);
                    DestroyMeshResources(data.CombineRoot);
                    Destroy(data.CombineRoot.gameObject);
                }

                FreeCombinedMeshId(id); 
            }
            _combinedMeshesToRefresh.Clear();

            // One CombineEntry value is reused for every entity and filled by MakeCombineEntry
            // before each BucketEntry.
            CombineEntry entry = new CombineEntry();
            for(int i = 0; i < uncombinedEntities.Count; ++i) {
                TerrainBlock block = uncombinedEntities[i].ResidentTerrainBlock;
                if (block != null) {
                    VectorI3 voxelIndex = block.GetVoxelFromWorldPosition(uncombinedEntities[i].Position);
                    TerrainChunk chunk = block.GetSafeChunkFromVoxel(voxelIndex.x, voxelIndex.y, voxelIndex.z);
                    if (chunk.IsValid) {
                        MakeCombineEntry(uncombinedEntities[i], ref entry);
                        BucketEntry(chunk, entry);
                    }
                }
            }
            uncombinedEntities.Clear();
        }

        /// <summary>
        /// Looks up the descriptor for the entity's prefab/prototype pair and fills entry with the
        /// entity, the descriptor slot index, the LOD0 vertex count and the material index. Returns
        /// false, with entry untouched, when the pair has no descriptor.
        /// </summary>
        private bool MakeCombineEntry(Entity entity, ref CombineEntry entry) {
            int descriptorIndex = _combineDescriptors.Find(GetDescriptorKey(entity.Prefab, entity.Prototype));
            if (descriptorIndex > 0) {
                CombineDescriptor descriptor = _combineDescriptors.Entries[descriptorIndex].Value;

                entry.Entity = entity;
                entry.DescriptorEntry = descriptorIndex;
                entry.VertexCount = (ushort)descriptor.Lod0VertexCount;
                entry.MaterialIndex = (ushort)descriptor.MaterialIndex;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Undoes the hiding done in CombineIntoOneMesh by turning the entity's renderers back on
        /// and re-enabling its LODGroup. It changes neither parenting nor _entityState; callers
        /// handle both.
        /// </summary>
        private void DecombineEntity(Entity entity) {
            GameObject go = entity.GO;
            if (go) {
                entity.Script.EnableRenderers(true, false);
                LODGroup lodGroup = go.GetComponent<LODGroup>();
                if (lodGroup) {
                    lodGroup.enabled = true;
                }
            }
        }

        private void RemoveChunkEntry(ref ChunkCombineData data, int index) {
            data.Entries.RemoveAtViaEndSwap(index);
        }

        /// <summary>
        /// Splits a chunk's bucket into single-material runs. With one material in the table the
        /// whole list is one run; otherwise the list is sorted by material index first. Example:
        /// material indices [2, 0, 2, 1] sort to [0, 1, 2, 2], giving runs [0], [1] and [2, 2].
        /// </summary>
        private void CombineIntoMeshes(TerrainChunk chunk, List<CombineEntry> entities) {
            if (entities.Count == 0) {
                return;
            }
            CombineEntry[] entries = entities.GetData();
            if (_combineMaterials.Length == 1) {
                CombineIntoMeshes(chunk, new ArraySegment<CombineEntry>(entries, 0, entities.Count), _combineMaterials[0]);
            } else {
                // The runs below are cut from entries after this sort.
                entities.Sort(CompareByMaterialIndex);
                int count = entities.Count;
                int startIndex = 0;
                while (startIndex < count) {
                    ushort materialIndex = entries[startIndex].MaterialIndex;
                    int endIndex = startIndex + 1;
                    while (endIndex < count) {
                        if (materialIndex != entries[endIndex].MaterialIndex) {
                            break;
                        }
                        ++endIndex;
                    }
                    CombineIntoMeshes(chunk, new ArraySegment<CombineEntry>(entries, startIndex, endIndex - startIndex), _combineMaterials[materialIndex]);
                    startIndex = endIndex;
                }
            }
        }

        /// <summary>
        /// Splits one material run into meshes whose summed LOD0 vertex counts stay below 65534,
        /// within a 16-bit index buffer. Example: 27 entries of 2500 vertices reach 65000 at the
        /// 26th and 67500 at the 27th, which flushes the first 26 as one mesh and starts a new run
        /// at 2500; reaching the end flushes that last single entry.
        /// </summary>
        private void CombineIntoMeshes(TerrainChunk chunk, ArraySegment<CombineEntry> segment, Material material) {
            if (segment.Count == 0) {
                return;
            }
            int vertexTotal = 0;
            int runStartIndex = segment.Offset;
            int i = segment.Offset;
            int endIndex = i + segment.Count;
            while (true) {
                // Reaching the end flushes whatever run is open; an empty run returns at once in
                // CombineIntoOneMesh.
                if (i == endIndex) {
                    CombineIntoOneMesh(chunk, new ArraySegment<CombineEntry>(segment.Array, runStartIndex, i - runStartIndex), material);
                    break;
                }
                int vertexCount = segment.Array[i].VertexCount;
                vertexTotal += vertexCount;
                // The current entry is left out of the flushed run and starts the next one, so a
                // flushed run never reaches 65534.
                if (vertexTotal >= 65534) {
                    CombineIntoOneMesh(chunk, new ArraySegment<CombineEntry>(segment.Array, runStartIndex, i - runStartIndex), material);
                    runStartIndex = i;
                    vertexTotal = vertexCount;
                }
                ++i;
            }
        }

        /// <summary>
        /// Builds one combined mesh for a run. It creates a root at the chunk's world position,
        /// allocates an id, reparents each entity under the root, marks it Combined and hides its
        /// own renderers and LODGroup. All LOD0 and all LOD1 meshes are then merged into two new
        /// Mesh objects. Any building-material entity in the run switches the LOD thresholds in
        /// SetupCombinedMeshContainer.
        /// </summary>
        private void CombineIntoOneMesh(TerrainChunk chunk, ArraySegment<CombineEntry> segment, Material material) {
            if (segment.Count == 0) {
                return;
            }
            IntMap<CombineDescriptor>.Entry[] descriptorEntries = _combineDescriptors.Entries;
            GameObject root = new GameObject(CombineMeshRootGOName);
            Transform rootT = root.transform;
            // The root joins the first entity's parent, so restoring children to root.parent later
            // puts them back there.
            rootT.SetParent(segment.Array[segment.Offset].Entity.GO.transform.parent);
            rootT.position = chunk.WorldPosition;

            int combinedMeshDataId = AllocateCombinedMeshId(chunk.BlockUID, rootT);

            List<Transform> meshes = StaticListInstance<Transform>.ClearAndGet();
            List<Mesh> meshLods = StaticListInstance<Mesh>.ClearAndGet();
            bool containsBuildingBlock = false;

            int endIndex = segment.Offset + segment.Count;
            for (int i = segment.Offset; i < endIndex; ++i) {
                Entity entity = segment.Array[i].Entity;
                // Setting Transform.parent keeps the entity's world pose, so the
                // localToWorldMatrix read below is unchanged by the reparenting.
                entity.Transform.parent = rootT;
                _entityState[(int)entity.Uid.Value] = new EntityState {
                    State = CombineState.Combined,
                    Data = combinedMeshDataId
                };
                GameObject entityGo = entity.GO;
                LODGroup entityLodGroup = entityGo.GetComponent<LODGroup>();
                entity.Script.EnableRenderers(false, false);
                containsBuildingBlock = containsBuildingBlock || entity.Prototype.Class.Contains(KnownTags.BuildingMaterials);
                if (entityLodGroup) {
                    entityLodGroup.enabled = false;
                }
                meshes.Add(entity.Transform);
                CombineDescriptor descriptor = descriptorEntries[segment.Array[i].DescriptorEntry].Value;
                // meshLods holds two meshes per entity, LOD0 at i*2 and LOD1 at i*2+1, matching
                // the order of meshes.
                meshLods.Add(descriptor.Lod0);
                meshLods.Add(descriptor.Lod1);
            }

            // One CombineInstance array serves both merges: transforms are set once, and only the
            // mesh field is swapped between the LOD0 and LOD1 passes.
            CombineInstance[] combineInstances = new CombineInstance[meshes.Count];
            for (int i = 0; i < combineInstances.Length; ++i) {
                // World matrices put the merged vertices in world space; the mesh container is
                // created at the world origin and keeps that pose when parented, so the vertices
                // land where the entities stand.
                combineInstances[i].transform = meshes[i].localToWorldMatrix;
            }
            Mesh lod0 = new Mesh();
            for (int i = 0; i < combineInstances.Length; ++i) {
                combineInstances[i].mesh = meshLods[i * 2];
            }
            lod0.CombineMeshes(combineInstances);

            Mesh lod1 = new Mesh();
            for (int i = 0; i < combineInstances.Length; ++i) {
                combineInstances[i].mesh = meshLods[i * 2 + 1];
                if (combineInstances[i].mesh == null) {
                    Debug.LogError("null mesh");
                }
            }
            lod1.CombineMeshes(combineInstances);

            SetupCombinedMeshContainer(root, material, lod0, lod1, containsBuildingBlock);

            FireCombinedMeshCreated(rootT);
        }

        /// <summary>
        /// Creates a Mesh child with the LOD0 renderer, a Mesh_LOD1 child with the LOD1 renderer,
        /// and a Mesh_Shadowcaster child that draws LOD1 into shadows only. The LOD0 and LOD1
        /// renderers cast no shadows, and the shadowcaster isn't in the LODGroup, so shadows come
        /// from the LOD1 geometry whichever level is shown.
        /// </summary>
        private static void SetupCombinedMeshContainer(GameObject root, Material material, Mesh lod0, Mesh lod1, bool containsBuildingBlock) {
            GameObject meshContainer = new GameObject("Mesh");
            // Assigning parent keeps the new object's world pose at the origin, which the
            // world-space vertices need.
            meshContainer.transform.parent = root.transform;
            Renderer lod0Renderer = meshContainer.AddComponent<MeshRenderer>();
            lod0Renderer.sharedMaterial = material;
            meshContainer.AddComponent<MeshFilter>().sharedMesh = lod0;
            lod0.RecalculateBounds();

            GameObject lod1MeshContainer = new GameObject("Mesh_LOD1");
            // Mesh_LOD1 has to be the first child of Mesh, because DestroyMeshResources finds the
            // LOD1 mesh through GetChild(0).
            lod1MeshContainer.transform.SetParent(meshContainer.transform, false);
            Renderer lod1Renderer = lod1MeshContainer.AddComponent<MeshRenderer>();
            lod1Renderer.sharedMaterial = material;
            lod1MeshContainer.AddComponent<MeshFilter>().sharedMesh = lod1;

            GameObject lod1ShadowMeshContainer = new GameObject("Mesh_Shadowcaster");
            lod1ShadowMeshContainer.transform.SetParent(meshContainer.transform, false);
            Renderer shadowRenderer = lod1ShadowMeshContainer.AddComponent<MeshRenderer>();
            shadowRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
            shadowRenderer.sharedMaterial = material;
            lod1ShadowMeshContainer.AddComponent<MeshFilter>().sharedMesh = lod1;

            lod0Renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lod1Renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lod1.RecalculateBounds();

            LODGroup lodGroup = meshContainer.AddComponent<LODGroup>();
            lodGroup.fadeMode = LODFadeMode.CrossFade;
            // Building-material runs stay on LOD0 down to 20% of screen height and on LOD1 down to
            // 1%; other runs switch at 50% and are culled below 15%, so building pieces keep
            // detail and stay visible much farther away.
            if (containsBuildingBlock) {
                LOD[] lods = new LOD[] {
                    new LOD() {
                        screenRelativeTransitionHeight = 0.2f,
                        renderers = new Renderer[] { lod0Renderer },
                        fadeTransitionWidth = 0.05f
                    },
                    new LOD() {
                        screenRelativeTransitionHeight = 0.01f,
                        renderers = new Renderer[] { lod1Renderer },
                        fadeTransitionWidth = 0.05f
                    }
                };
                lodGroup.SetLODs(lods);
            } else {
                LOD[] lods = new LOD[] {
                    new LOD() {
                        screenRelativeTransitionHeight = 0.5f,
                        renderers = new Renderer[] { lod0Renderer },
                        fadeTransitionWidth = 0.05f
                    },
                    new LOD() {
                        screenRelativeTransitionHeight = 0.15f,
                        renderers = new Renderer[] { lod1Renderer },
                        fadeTransitionWidth = 0.05f
                    }
                };
                lodGroup.SetLODs(lods);
            }
            lodGroup.RecalculateBounds();
        }

        /// <summary>
        /// Scans forward from _nextId for a slot with BlockUid 0, wrapping from 4095 back to 1,
        /// then claims it for the block and root and marks it active. _nextId is left on the
        /// claimed slot, so the next search starts there and steps past it.
        /// </summary>
        private int AllocateCombinedMeshId(ushort blockUid, Transform root) {
            while (true) {
                if (_combinedMeshes[_nextId].BlockUid == 0) {
                    _combinedMeshes[_nextId].BlockUid = blockUid;
                    _combinedMeshes[_nextId].CombineRoot = root;
                    _activeCombineMeshIds.Add(_nextId);
                    return (ushort)_nextId;
                }
                ++_nextId;
                if (_nextId == kMaxCombinedMeshes) {
                    _nextId = 1;
                }
            }
        }

        /// <summary>
        /// Resetting to default clears both BlockUid, which marks the slot free for
        /// AllocateCombinedMeshId, and the root reference.
        /// </summary>
        private void FreeCombinedMeshId(int id) {
            _activeCombineMeshIds.Remove(id);
            _combinedMeshes[id] = new CombinedMeshData();
            _combinedMeshesToRefresh.Remove(id);
        }

        /// <summary>
        /// Destroys the two Mesh assets made in CombineIntoOneMesh: LOD0 on the Mesh child and LOD1
        /// on its first child. The shadowcaster shares the LOD1 mesh, so it needs nothing separate;
        /// game objects are left to the caller.
        /// </summary>
        private static void DestroyMeshResources(Transform root) {
            Transform meshContainer = root.FindChild("Mesh");
            Destroy(meshContainer.GetComponent<MeshFilter>().sharedMesh);
            Destroy(meshContainer.GetChild(0).GetComponent<MeshFilter>().sharedMesh);
        }

        /// <summary>
        /// Packs the prefab id into the upper 16 bits and the prototype id into the lower ones.
        /// Example: prefab id 3 and prototype id 10 give 3 &lt;&lt; 16 | 10 = 196618.
        /// </summary>
        private static int GetDescriptorKey(PrefabReference prefab, EntityPrototype proto) {
            return prefab._id << 16 | proto.ID.m_Id;
        }

        /// <summary>
        /// Prototype-level test: disabled prototypes never combine, and ForceMeshCombining
        /// overrides every later check. Otherwise only building materials qualify, excluding
        /// prototypes with a door facet or an energy network node designation, and unit prototypes.
        /// </summary>
        public static bool ShouldBeCombinable(EntityPrototype proto) {
            if (proto.Disabled) {
                return false;
            }
            if (proto.ForceMeshCombining) {
                return true;
            }
            if (!proto.Class.Contains(KnownTags.BuildingMaterials)) {
                return false;
            }
            if (proto.GetFacet<DoorFacet>() != null) {
                return false;
            }

            if (proto.GetFacet<EntityEnergyNetworkNodeDesignation>() != null) {
                return false;
            }
            if (proto is UnitPrototype) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rejects any prefab with an Animator or Rigidbody anywhere in its hierarchy, inactive
        /// objects included, since the merged mesh is static and would not follow such moving
        /// parts.
        /// </summary>
        public static bool ShouldBeCombinable(GameObject representativeGo) {
            if (representativeGo.GetComponentInChildren<Animator>(true)) {
                return false;
            }
            if (representativeGo.GetComponentInChildren<Rigidbody>(true)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks a prefab against the layout combining expects and returns the first failure in
        /// this order: MeshRenderer and LODGroup present, at least two LODs, a distinct LOD1 mesh
        /// with fewer vertices, the LOD1 object as the prefab's first child, and one shared
        /// material. It is stricter than InitializeCombineDescriptors, which falls back to LOD0
        /// when there is no second LOD.
        /// </summary>
        public static CombineValidity ValidateForCombining(GameObject representativeGo) {
            MeshRenderer renderer = representativeGo.GetComponent<MeshRenderer>();
            if (!renderer) {
                return CombineValidity.MissingRenderer;
            }
            LODGroup lodGroup = representativeGo.GetComponent<LODGroup>();
            if (!lodGroup) {
                return CombineValidity.MissingLodGroup;
            }
            LOD[] lods = lodGroup.GetLODs();
            if (lods.Length < 2) {
                return CombineValidity.Only1Lod;
            }
            MeshFilter meshFilter = representativeGo.GetComponent<MeshFilter>();
            Mesh mesh = meshFilter.sharedMesh;
            Renderer lod1Renderer = lods[1].renderers[0];
            MeshFilter lod1Filter = lod1Renderer.GetComponent<MeshFilter>();
            Mesh lod1 = lod1Filter.sharedMesh;
            if (mesh == lod1) {
                return CombineValidity.Lod1IsLod0;
            }
            // LOD1 must have strictly fewer vertices than LOD0; equal counts also fail.
            if (mesh.vertexCount <= lod1.vertexCount) {
                return CombineValidity.LodVertexCount;
            }
            GameObject lodGo = lod1Filter.gameObject;
            // childCount is checked first so GetChild(0) isn't called on a prefab with no
            // children.
            if (representativeGo.transform.childCount == 0 || representativeGo.transform.GetChild(0).gameObject != lodGo) {
                return CombineValidity.LodLocation;
            }
            Material mat = renderer.sharedMaterial;
            Material mat1 = lod1Renderer.sharedMaterial;
            if (mat != mat1) {
                return CombineValidity.MaterialMismatch;
            }
            return CombineValidity.Ok;
        }
    }
}
