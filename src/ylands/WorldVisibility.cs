/*
 * Tracks which terrain blocks and entities are visible and raises batched change events once per
 * DispatchEvents call. The constructor subscribes to the world's entity notifications, and the
 * handlers only buffer game-object assignments, removals and first previous positions until the
 * next dispatch. DispatchEvents compares the area-of-interest blocks with the visible set from the
 * last call and fires block exit events before enter events. It then turns those block changes and
 * the buffered entity changes into one map of per-entity events keyed by uid. That map goes to
 * OnEntityVisibilityChanged, then each entity's script is told and the visible-entity set updated,
 * and every buffer is cleared.
 */
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
    public sealed class WorldVisibility
    {
        private IAreaOfInterest _aoi;
        private TerrainEngine.WorldEngine _engine;
        private WorldData _world;

        /// <summary>
        /// Packed indices of blocks that were Built and not culled at the last dispatch; this set
        /// and _nextVisibleBlocks trade roles at the end of each dispatch.
        /// </summary>
        private  LongSet _visibleBlocks = new LongSet(100);
        private LongSet _nextVisibleBlocks = new LongSet(100);

        /// <summary>
        /// Block enter (true) and exit (false) events collected in one dispatch, later reused to
        /// find the entities inside those blocks.
        /// </summary>
        private List<Tuple<TerrainEngine.TerrainBlock, bool>> _blockEvents =
            new List<Tuple<TerrainEngine.TerrainBlock, bool>>(64);

        /// <summary>
        /// Maps each entity to its position before its first move since the last dispatch.
        /// </summary>
        private Dictionary<Entity, Vector3> _movedEntities = new Dictionary<Entity, Vector3>(64);
        /// <summary>
        /// Latest game-object change per entity uid since the last dispatch, true for assigned and
        /// false for removed; a later call overwrites an earlier one, so assigned then removed in
        /// one frame counts as removed.
        /// </summary>
        private YuidMap<Tuple<Entity, bool>> _goAssignedOrRemoved = new YuidMap<Tuple<Entity, bool>>();
        /// <summary>
        /// Per-uid events built during a dispatch; each write replaces the previous one, so for one
        /// entity the last rule applied wins.
        /// </summary>
        private YuidMap<EntityVisibilityChangeEvent> _visibilityEventBuilder = new YuidMap<EntityVisibilityChangeEvent>();
        /// <summary>
        /// Uids of storage-less entities currently shown; an entity with a Storage is judged by its
        /// storage's uid in this set.
        /// </summary>
        private IntSet _visibleEntities = new IntSet();
        private List<Entity> _removedScratch = new List<Entity>();

        public event System.Action<TerrainEngine.TerrainBlock> OnBlockBecameVisible = delegate { };
        
        public event System.Action<TerrainEngine.TerrainBlock> OnBlockBecameInvisible = delegate { };
        
        public event System.Action<YuidMap<EntityVisibilityChangeEvent>> OnEntityVisibilityChanged = delegate { };
        
        public WorldVisibility(TerrainEngine.WorldEngine engine, WorldData world, bool noVisiblityDummy)
        {
            // A dummy leaves _engine null, so DispatchEvents returns at once, and no world events
            // are subscribed.
            if (noVisiblityDummy)
            {
                return;
            }
            _aoi = EmptyAreaOfInterest.Instance;
            _engine = engine;

            world.OnEntityGoAssigned += OnEntityGoAssigned;
            world.OnEntityMoved += OnEntityMoved;
            world.OnEntityGoRemoved += OnEntityGoRemoved;
        }

        public IAreaOfInterest VisibilityArea
        {
            get { return _aoi; }
            // Null falls back to the empty area, so DispatchEvents can always call GetBlocks on
            // it.
            set { _aoi = value ?? EmptyAreaOfInterest.Instance; }
        }
        
        /// Responsible, for block enter and block exit events.
        /// Block enter is when a block became visible, new entities might become visible.
        /// Block exit is when a block is no longer visible, entites might become invisible.
        public void DispatchEvents()
        {
            if(_engine == null) return;
            // Outside the Low level both limits stay at float.MaxValue, so no block is culled by
            // distance or height.
            float cullingDistanceSqr = float.MaxValue;
            float cullingVerticalDistance = float.MaxValue;
            var currentLevel = GfxQualityConfig.Current.LevelOfDetailLevel;
            switch (currentLevel)
            {
                case (GfxQualityConfig.LevelOfDetail.Low):
                    // 96*96 = 9216 is compared against squared distance, so the radius is 96
                    // units; 40*1 is the height limit used by IsCulledByGraphicSettings.
                    cullingDistanceSqr = 96*96;
                    cullingVerticalDistance = 40*1;
                    break;
            }
            //cull by graphics config
            var areaOfInterest = _aoi.GetBlocks();
            // After the previous swap this set still holds the leftover blocks from the last call,
            // so it must be emptied first.
            _nextVisibleBlocks.Clear();
            _blockEvents.Clear();
            foreach (var blockIndex in areaOfInterest)
            {
                var blockInfo = _engine.GetBlockInfo(blockIndex);
                // A culled block is skipped before the Remove below, so if it was visible it stays
                // in _visibleBlocks and is handled as a block that left.
                if (IsCulledByGraphicSettings(blockInfo, cullingDistanceSqr, cullingVerticalDistance))
                {
                    continue;
                }
                // blockEnter
                var hasBlockEntered = blockInfo.CurrentState == WorldEngine.BlockState.Built;
                var wasVisible = _visibleBlocks.Contains(blockIndex);
                if (hasBlockEntered)
                {
                    _nextVisibleBlocks.Add(blockIndex);
                    if (!wasVisible)
                    {// good we have a block enter
                        _blockEvents.Add(Tuple.Create(blockInfo.Block, true));
                    }
                }
                // Removing every checked index leaves in _visibleBlocks only blocks that fell out
                // of the area or were culled; a block still in the area that stopped being Built
                // is dropped here without an exit event.
                _visibleBlocks.Remove(blockIndex);
            }
            foreach (var leftBlock in _visibleBlocks)
            {
                var blockInfo = _engine.GetBlockInfo(leftBlock);
                // Exit events are raised only for blocks still Built; other leftover blocks
                // disappear from the set without an event.
                var hasBlockExit = blockInfo.CurrentState == WorldEngine.BlockState.Built;
                if (hasBlockExit)
                {
                    _blockEvents.Add(Tuple.Create(blockInfo.Block, false));
                }
            }
            // After the swap _visibleBlocks is the new set, which the entity checks below read.
            Swapper.Swap(ref _visibleBlocks, ref _nextVisibleBlocks);
            // The two loops below expect the sort to put exit (false) events first, so listeners
            // see blocks disappear before new ones appear.
            _blockEvents.SortBy(x => x._2);
            int idx = 0;
            while (idx < _blockEvents.Count && !_blockEvents[idx]._2)
            {
                OnBlockBecameInvisible(_blockEvents[idx]._1);
                idx++;
            }
            while (idx < _blockEvents.Count)
            {
                OnBlockBecameVisible(_blockEvents[idx]._1);
                idx++;
            }
            //Build entity visibility change events
            long nextBlockIndex;
            foreach (var goAssignedOrRemoved in _goAssignedOrRemoved)
            {
                var entity = goAssignedOrRemoved.Value._1;
                var assigned = goAssignedOrRemoved.Value._2;
                if (assigned)
                {
                    // go assigned and maybe block visibility changed, possibly both and we ask block visibility twice
                    // go assigned
                    if (entity.GO)
                    {
                        if (entity.Storage == null)
                        {
                            // A storage-less entity counts as visible when its root entity's
                            // resident block is in the new visible set.
                            nextBlockIndex = BlockCoordinatePacker.Pack(entity.GetRootEntity().ResidentBlockIndex);
                            if (_visibleBlocks.Contains(nextBlockIndex))
                            {
                                _visibilityEventBuilder[ (int) entity.Uid.Value] = new EntityVisibilityChangeEvent(entity, true);
                            }
                        }
                        else
                        {
                            // A stored entity follows its storage: it is visible only when the
                            // storage's uid is in _visibleEntities.
                            if (_visibleEntities.Contains((int)entity.Storage.Uid.Value))
                            {
                                _visibilityEventBuilder[(int)entity.Uid.Value] = new EntityVisibilityChangeEvent(entity, true);
                            }
                        }
                    }
                }
                else
                {
                    // Removals are applied after all events are built, so any event gathered for
                    // this entity is dropped again.
                    _removedScratch.Add(entity);
                }
            }
            foreach (var movedEntity in _movedEntities)
            {
                if ((movedEntity.Key.Storage == null))
                {
                    if( !movedEntity.Key.GO) continue;
                    nextBlockIndex = BlockCoordinatePacker.Pack(movedEntity.Key.ResidentBlockIndex);
                    // The previous position is mapped to its block so that only block crossings
                    // are checked; a move inside one block produces nothing.
                    var prevBlockIndex =
                        BlockCoordinatePacker.Pack(_engine.Informations.GetBlockFromWorldPosition(movedEntity.Value));
                    if (nextBlockIndex != prevBlockIndex)
                    {
                        var visibleBlock = _visibleBlocks.Contains(nextBlockIndex);
                        var visibleEntity = _visibleEntities.Contains((int) movedEntity.Key.Uid.Value);
                        // An event is made only when the new block's visibility disagrees with the
                        // entity's recorded state, e.g. a hidden entity moving into a visible
                        // block gets a visible event.
                        if (visibleBlock != visibleEntity)
                        {
                            // visibility changed
                            _visibilityEventBuilder[(int) movedEntity.Key.Uid.Value] = new EntityVisibilityChangeEvent(movedEntity.Key, visibleBlock);
                        }
                    }
                }
            }
            // Block changes are processed last, so they overwrite any assign or move event already
            // stored for the same entity.
            for (idx = 0; idx < _blockEvents.Count; idx++)
            {
                var blockEnter = _blockEvents[idx]._2;
                WorldBlockData worldBlockInfo = _blockEvents[idx]._1.GetWorldBlockData();
                foreach (var x in worldBlockInfo._entities)
                {
                    var entity = x.Value;
                    if (entity.GO)
                    {
                        bool visible = _visibleEntities.Contains((int) entity.Uid.Value);
                        if (visible != blockEnter)
                        {
                            _visibilityEventBuilder[(int) entity.Uid.Value] = new EntityVisibilityChangeEvent(entity, blockEnter);
                        }
                    }
                }
            }
            // Dropping the uid from both the visible set and the builder means a removed entity
            // gets no event this dispatch and is treated as not visible afterwards.
            foreach (var removedEntityUid in _removedScratch)
            {
                var fkin = (int) removedEntityUid.Uid.Value;
                _visibleEntities.Remove(fkin);
                _visibilityEventBuilder.Remove(fkin);
            }
            // Listeners run before ToggleEntityVisibility updates the visible set and notifies the
            // entity scripts.
            OnEntityVisibilityChanged(_visibilityEventBuilder);
            ToggleEntityVisibility(_visibilityEventBuilder);
            // Clearing every buffer ends the batch; notifications arriving after this point belong
            // to the next dispatch.
            _visibilityEventBuilder.Clear();
            _goAssignedOrRemoved.Clear();
            _movedEntities.Clear();
            _removedScratch.Clear();
        }

        /// <summary>
        /// Returns true when the block should be treated as out of view; with no player every block
        /// is culled, and a block without a Block object is never culled. With the Low limits, a
        /// player at y=50 and a block centred at y=-8 is culled by height because 50 &gt; 40. A
        /// flat distance of 100 gives 10000 &gt; 9216, so that block is culled by distance.
        /// </summary>
        private bool IsCulledByGraphicSettings(WorldEngine.BlockInfo blockInfo, float cullingDistanceSqr, float cullingVerticalDistance)
        {
            var player = g.Player;
            if (player == null) return true;
            if (blockInfo.Block == null) return false;
            Vector3 blockCenter = blockInfo.Block.CenterPosition;
            Vector3 playerPos = player.Position;
            if ((blockCenter.y < 0f && playerPos.y > cullingVerticalDistance) ||
                (playerPos.y < -cullingVerticalDistance && blockCenter.y > 0f)) {
                // we are separated by a vertical culling distance
                return true;
            }
            if (VectorUtil.FlatDistanceSqr(playerPos, blockCenter) > cullingDistanceSqr)
            {
                // past max distance
                return true;
            }
            return false;
        }

        // after this tha map is supposed to contain (Entity, bool visibility changed) exlcuding entities without reason
        private void ToggleEntityVisibility(YuidMap<EntityVisibilityChangeEvent> changes)
        {
            foreach (var pair in changes)
            {
                if (pair.Value.Entity.Storage == null)
                {
                    if (pair.Value.Visibile)
                    {
                        _visibleEntities.Add(pair.Key);
                    }
                    else
                    {
                        _visibleEntities.Remove(pair.Key);
                    }
                    
                }
                pair.Value.Entity.Script.OnVisibilityChanged(pair.Value.Visibile);
            }
        }

        private void OnEntityGoAssigned(Entity entity)
        {
            // Keyed by uid, so repeated notifications for one entity collapse to the latest one.
            _goAssignedOrRemoved[(int) entity.Uid.Value] = Tuple.Create(entity, true);
        }

        private void OnEntityGoRemoved(Entity entity)
        {
            _goAssignedOrRemoved[(int)entity.Uid.Value] = Tuple.Create(entity, false);
        }

        private void OnEntityMoved(Entity entity, Vector3 previousPosition)
        {
            if (entity.GO)
            {
                // Only entities with a game object are tracked; repeated moves keep the
                // first stored previous position.
                if (!_movedEntities.ContainsKey(entity))
                {
                    _movedEntities[entity] = previousPosition;
                }
            }
        }
    }
}
