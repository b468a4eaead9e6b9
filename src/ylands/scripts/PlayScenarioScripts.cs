/*
 * Runs a scenario's game logic objects during play. Objects are kept in a list, in a Suid lookup
 * and, when they need updating, in an update subset; event listeners among them are sorted into
 * lists by interaction type. Init starts the objects already added, hooks player action and pick
 * callbacks and world entity events, and routes them through OnActEvent to matching listeners;
 * later additions start at once. Simulate does nothing until Start, then updates objects and
 * counts down postponed action batches. Game logic objects and pending batches are saved and
 * loaded in one binary layout, and questions to players are queued per player.
 */
namespace ylands.scripts {
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using persistence;

    public partial class PlayScenarioScripts : CommonScenarioScripts {
        /// <summary>
        /// Holds the WorldData given to Init; it is null before Init runs.
        /// </summary>
        public WorldData World { get { return _world; } }

        /// <summary>
        /// Every play object in the order it was added; Init starts them and serialization writes
        /// them in this order.
        /// </summary>
        private List<PlayGameLogicObject> _gameLogicObjects = new List<PlayGameLogicObject>();
        /// <summary>
        /// Keyed by Eglo.Uid. Adding a second object with the same uid replaces this entry, while
        /// the list keeps both objects.
        /// </summary>
        private Dictionary<Suid, PlayGameLogicObject> _gameLogicObjectsByUid = new Dictionary<Suid, PlayGameLogicObject>();
        /// <summary>
        /// Objects whose HasUpdate was true when they were added; only these are updated by
        /// Simulate.
        /// </summary>
        private List<PlayGameLogicObject> _updatableGameLogicObjects = new List<PlayGameLogicObject>();
        /// <summary>
        /// Batches of actions deferred by a wait action; each holds its remaining seconds, counted
        /// down by YTime.RealDt here and by YTime.GameDt in the game-time list.
        /// </summary>
        private List<PostponedActions> _postponedByRealTimeActions = new List<PostponedActions>();
        private List<PostponedActions> _postponedByGameTimeActions = new List<PostponedActions>();
        /// <summary>
        /// The exact delegate instances subscribed for each player, so that OnPlayerDisconnected
        /// can remove those same instances.
        /// </summary>
        private Dictionary<Player, PlayerCallbacks> _playerCallbacks = new Dictionary<Player, PlayerCallbacks>();
        /// <summary>
        /// The four listener lists are filled by AddPlayGameLogicObject according to the
        /// interaction event type, and are read by OnActEvent.
        /// </summary>
        private List<PlayEventListener> _onActStartListeners = new List<PlayEventListener>();
        private List<PlayEventListener> _onActEndListeners = new List<PlayEventListener>();
        private List<PlayEventListener> _onActInterruptedListeners = new List<PlayEventListener>();
        private List<PlayEventListener> _onActBlockedListeners = new List<PlayEventListener>();
        /// <summary>
        /// A first-in, first-out queue of questions per player; only the head is shown to the
        /// player.
        /// </summary>
        private Dictionary<Player, PlayerActiveQuestions> _playerActiveQuestions = new Dictionary<Player, PlayerActiveQuestions>();
        public delegate void OnEntityPositionChanged(Entity entity);
        /// <summary>
        /// Movement callbacks keyed by terrain block index; each value is a combined delegate
        /// chain.
        /// </summary>
        private Dictionary<VectorI3, OnEntityPositionChanged> _entityPositionChangedCBs = new Dictionary<VectorI3, OnEntityPositionChanged>();

        private bool _wasInited;
        private bool _wasStarted;
        private GameObject _scriptParent;
        /// <summary>
        /// Allocation starts at 1000000000: the first call to _AllocateSuid returns 1000000000 and
        /// the next returns 1000000001.
        /// </summary>
        private int _nextSuid = 1000000000;
        private WorldData _world;
        /// <summary>
        /// Returns the current counter value as a Suid and then advances the counter by one.
        /// </summary>
        public Suid _AllocateSuid() {
            Suid x = new Suid((uint)_nextSuid);
            System.Threading.Interlocked.Increment(ref _nextSuid);
            
            return x;
        }

        /// <summary>
        /// The order matters. Objects added before this call are started under a new parent
        /// GameObject. Present and future players are hooked. Existing entities are replayed as
        /// spawned so movement listeners see them. World events are subscribed, and _wasInited is
        /// set last so that later additions start themselves.
        /// </summary>
        internal override void Init(WorldData data) {
            _world = data;

            _scriptParent = new GameObject("Script objects");
            _scriptParent.AddComponent<CPlayScenarioScripts>();

            for (int i = 0; i < _gameLogicObjects.Count; i++) {

                _gameLogicObjects[i].Start(_scriptParent, this);
            }
            
            foreach (Player player in g.Players) {
                AttachToPlayerCallbacks(player);
            }
            mp.Server.Instance.OnPlayerControlGained += OnPlayerConnected;
            mp.Server.Instance.OnPlayerControlLost += OnPlayerDisconnected;

            // Entities that already exist get the same block notification that a newly spawned
            // entity would get.
            foreach (Entity e in _world._entities.Values) {
                OnEntitySpawned(e);
            }
            _world.OnEntitySpawned += OnEntitySpawned;
            _world.OnEntityDespawned += OnEntityDespawned;
            _world.OnEntityMoved += OnEntityMoved;
            _world.OnEntityDamaged += OnEntityWasDamaged;
            _world.OnEntityDestroyed += OnEntityWasDestroyed;
            
            _wasInited = true;
        }

        /// <summary>
        /// Until this runs, Simulate returns immediately, so objects are neither updated nor
        /// counted down.
        /// </summary>
        internal override void Start() {
            _wasStarted = true;
        }

        public void DeepMoveGameLogics(Vector3 offset) {
            foreach (PlayGameLogicObject obj in _gameLogicObjects) {
                obj.DeepMove(offset);
            }
        }

        /// <summary>
        /// A destruction caused by a Player is reported as the start of the destroy action at full
        /// progress. Null damage and sources that are not players are ignored.
        /// </summary>
        private void OnEntityWasDestroyed(Entity victim, DamageInstance damage) {
            Player player = damage?.Source as Player;
            if (player != null) {
                OnActStart(player, g.DB.GetAction(EditActionEntityTarget.ActionDestroyID), victim, 1);
            }
        }

        /// <summary>
        /// Damage caused by a player is reported the same way, using the damage action.
        /// </summary>
        private void OnEntityWasDamaged(Entity victim, DamageInstance damage) {
            Player player = damage?.Source as Player;
            if( player != null )
                OnActStart(player, g.DB.GetAction(EditActionEntityTarget.ActionDamageID), victim, 1);
        }
        
        /// <summary>
        /// Does nothing if Init never ran, because _world is still null.
        /// </summary>
        internal override void End() {
            if( _world == null )
                return;
            _world.OnEntityDamaged -= OnEntityWasDamaged;
            _world.OnEntityDestroyed -= OnEntityWasDestroyed;
            _world.OnEntitySpawned -= OnEntitySpawned;
            _world.OnEntityDespawned -= OnEntityDespawned;
            _world.OnEntityMoved -= OnEntityMoved;
        }

        /// <summary>
        /// Delegates are immutable, so += makes a new chain that must be written back to the
        /// dictionary. For the first callback on a block, an empty anonymous delegate serves as the
        /// starting chain.
        /// </summary>
        public void AttachListenerToEntityMovement(VectorI3 blockId, OnEntityPositionChanged cb) {
            OnEntityPositionChanged onEntityChanged;
            if (!_entityPositionChangedCBs.TryGetValue(blockId, out onEntityChanged)) {
                onEntityChanged = 
                    delegate(Entity entity) {
                    };
            }
            onEntityChanged += cb;
            _entityPositionChangedCBs[blockId] = onEntityChanged;
        }

        /// <summary>
        /// Invokes the chain registered for the block, if there is one; blocks with no registration
        /// are ignored.
        /// </summary>
        private void EntityMoved(Entity entity, VectorI3 blockId) {
            OnEntityPositionChanged onEntityChanged;
            if( _entityPositionChangedCBs.TryGetValue(blockId, out onEntityChanged) )
                onEntityChanged(entity);
        }

        /// <summary>
        /// Listeners on the old block are notified, and listeners on the new block are notified
        /// only when it differs, so a move inside one block notifies just once.
        /// </summary>
        private void OnEntityMoved(Entity entity, Vector3 oldPosition) {
            TerrainEngine.TerrainInformation terrainInfo = entity.World.TerrainInfo;
            VectorI3 oldBlockId = terrainInfo.GetBlockFromWorldPosition(oldPosition);
            EntityMoved(entity, oldBlockId);

            VectorI3 newBlockId = terrainInfo.GetBlockFromWorldPosition(entity.Position);
            if (oldBlockId != newBlockId) {
                EntityMoved(entity, newBlockId);
            }
        }

        /// <summary>
        /// Only entities whose Storage is null notify, and they use their resident block.
        /// </summary>
        private void OnEntitySpawned(Entity entity) {
            if (entity.Storage == null) {
                EntityMoved(entity, entity.ResidentBlockIndex);
            }
        }

        /// <summary>
        /// A despawn notifies the listeners on the block at the entity's current position.
        /// </summary>
        private void OnEntityDespawned(Entity entity) {
            VectorI3 newBlockId = entity.World.TerrainInfo.GetBlockFromWorldPosition(entity.Position);
            EntityMoved(entity, newBlockId);
        }

        private void OnPlayerConnected(mp.ServerToClientConnection connection, Player player) {
            AttachToPlayerCallbacks(player);
        }

        /// <summary>
        /// Removes the same delegate instances that AttachToPlayerCallbacks subscribed; a player
        /// who was never attached is skipped.
        /// </summary>
        private void OnPlayerDisconnected(mp.ServerToClientConnection connection, Player player) {
            PlayerCallbacks callbacks;
            if (_playerCallbacks.TryGetValue(player, out callbacks)) {
                player.Callbacks.OnActStart -= callbacks.OnActStart;
                player.Callbacks.OnActEnd -= callbacks.OnActEnd;
                player.Callbacks.OnActInterrupted -= callbacks.OnActInterrupted;
                player.Callbacks.OnActFailed -= callbacks.OnActFailed;
                player.Callbacks.OnPickStart -= callbacks.OnPickStart;
                player.Callbacks.OnPickEnd -= callbacks.OnPickEnd;
                player.Callbacks.OnPickInterrupted -= callbacks.OnPickInterrupted;
                player.Callbacks.OnAliveStateChange -= callbacks.OnAliveStateChange;
                _playerCallbacks.Remove(player);
            }
        }

        /// <summary>
        /// Each handler captures this player, so one handler shape serves many players. The
        /// instances are stored in PlayerCallbacks so they can be unsubscribed later, and a repeat
        /// call for the same player replaces the stored entry.
        /// </summary>
        private void AttachToPlayerCallbacks(Player player) {
            PlayerCallbacks callbacks = new PlayerCallbacks();
            _playerCallbacks[player] = callbacks;
            
            ylands.PlayerCallbacks.PlayerActDelegate onActStart = 
                delegate(ActionExecution ae, float percentDone) {
                    OnActStart(player, ae.Action.Prototype, ae.Target.Entity, percentDone);
                };
            callbacks.OnActStart = onActStart;
            player.Callbacks.OnActStart += onActStart;

            ylands.PlayerCallbacks.PlayerActDelegate onActEnd = 
                delegate(ActionExecution ae, float percentDone) {
                    OnActEnd(player, ae.Action.Prototype, ae.Target.Entity, percentDone);
                };
            callbacks.OnActEnd = onActEnd;
            player.Callbacks.OnActEnd += onActEnd;

            ylands.PlayerCallbacks.PlayerActDelegate onActInterrupted = 
                delegate(ActionExecution ae, float percentDone) {
                    OnActInterrupted(player, ae.Action.Prototype, ae.Target.Entity, percentDone);
                };
            callbacks.OnActInterrupted = onActInterrupted;
            player.Callbacks.OnActInterrupted += onActInterrupted;

            ylands.PlayerCallbacks.PlayerActFailedDelegate onActFailed = 
                delegate(YAction action, Player actor, ActionTarget targetEntity) {
                    // Failed actions go to the blocked listeners with progress 0.
                    OnActBlocked(player, action, targetEntity.Entity, 0);
                };
            callbacks.OnActFailed = onActFailed;
            player.Callbacks.OnActFailed += onActFailed;

            // The pick action is looked up once per player and shared by the three pick handlers
            // below.
            YAction pickAction = g.DB.GetAction(new AssetID(56));
            
            // Picks are mapped to action events with fixed progress values: start 0, end 1 and
            // interrupted 0.5; OnActEvent does not use progress when matching.
            ylands.PlayerCallbacks.PlayerPickDelegate onPickStart = 
                delegate (Entity entity) {
                    OnActStart(player, pickAction, entity, 0);
                };
            callbacks.OnPickStart = onPickStart;
            player.Callbacks.OnPickStart += onPickStart;

            ylands.PlayerCallbacks.PlayerPickDelegate onPickEnd = 
                delegate (Entity entity) {
                    OnActEnd(player, pickAction, entity, 1);
                };
            callbacks.OnPickEnd = onPickEnd;
            player.Callbacks.OnPickEnd += onPickEnd;

            ylands.PlayerCallbacks.PlayerPickDelegate onPickInterrupted = 
                delegate (Entity entity) {
                    OnActInterrupted(player, pickAction, entity, 0.5f);
                };
            callbacks.OnPickInterrupted = onPickInterrupted;
            player.Callbacks.OnPickInterrupted += onPickInterrupted;

            Action<bool> onAliveStateChange = 
                delegate (bool alive) {
                    OnAliveStateChanged(player, alive);
                };
            callbacks.OnAliveStateChange = onAliveStateChange;
            player.Callbacks.OnAliveStateChange += onAliveStateChange;
        }

        private partial class PostponedActions {
            public float _time;
            public EditScriptAction[] _actions;
            public Yuid _entity;
            public PostponedActions(float time, EditScriptAction[] actions, Yuid entity) {
                _time = time;
                _actions = actions;
                _entity = entity;
            }

            /// <summary>
            /// Layout: time as float, action count as int, each action, then the entity id.
            /// Deserialize reads the same fields in the same order.
            /// </summary>
            public void Serialize(BinarySerializer bs) {
                bs.Write(_time);
                bs.Write(_actions.Length);
                for (int i = 0; i < _actions.Length; i++) {
                    _actions[i].Serialize(bs);
                }
                bs.Write(_entity);
            }

            public static PostponedActions Deserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css) {
                float time = bd.ReadFloat();
                var actions = new EditScriptAction[bd.ReadInt()];
                for (int i = 0; i < actions.Length; i++) {
                    actions[i] = NotSealedClassSeriazable<EditScriptAction>.Deserialize(bd, version, css);
                }
                // The entity id is read as a uint and wrapped back into a Yuid.
                return new PostponedActions(time, actions, new Yuid(bd.ReadUInt()));
            }
        }

        private class PlayerCallbacks {
            public ylands.PlayerCallbacks.PlayerActDelegate OnActStart;
            public ylands.PlayerCallbacks.PlayerActDelegate OnActEnd;
            public ylands.PlayerCallbacks.PlayerActDelegate OnActInterrupted;
            public ylands.PlayerCallbacks.PlayerActFailedDelegate OnActFailed;
            public ylands.PlayerCallbacks.PlayerPickDelegate OnPickStart;
            public ylands.PlayerCallbacks.PlayerPickDelegate OnPickEnd;
            public ylands.PlayerCallbacks.PlayerPickDelegate OnPickInterrupted;
            
            public System.Action<bool> OnAliveStateChange;
        }

        /// <summary>
        /// Wraps one player's question queue so it can be created on first use.
        /// </summary>
        private class PlayerActiveQuestions {
            public System.Collections.Generic.Queue<EditAskQuestion> Questions;

            public PlayerActiveQuestions() {
                Questions = new Queue<EditAskQuestion>();
            }
        }

        private class EditAskQuestion {
            public string Questioner;
            public string Question;
            public EditAskPlayerOption[] Options;
            public EditScriptAction[] DefaultAction;
            public Entity TriggerEntity;

            /// <summary>
            /// Matching ignores case by comparing upper-cased strings, so the answer "yes" selects
            /// an option named "Yes". An answer that matches no option returns DefaultAction.
            /// </summary>
            internal EditScriptAction[] GetAction(string answer) {
                foreach (EditAskPlayerOption askPlayerOption in Options) {
                    if (askPlayerOption.Option.ToUpper() == answer.ToUpper())
                        return askPlayerOption.Action;
                }
                return DefaultAction;
            }
        }

        private void OnAliveStateChanged(Player player, bool alive) {
            if (!alive) {
                if (player.AwaitingRespawn()) {
                }
            }
        }

        /// <summary>
        /// A listener fires only if it can trigger, the sender test accepts the player, the
        /// requested action ID equals the performed one, and a non-null target passes the entity
        /// target test. The cast is safe because only interaction-event listeners are added to
        /// these lists; percentdone takes no part in matching.
        /// </summary>
        private void OnActEvent(Player player, YAction action, Entity targetEntity, float percentdone, List<PlayEventListener> listeners) {
            foreach (PlayEventListener eventListener in listeners) {
                if (!eventListener.CanTrigger()) {
                    continue;
                }
                EditOnPlayerInteractionWithEntityEvent onPlayerInteraction = eventListener.EventListener.Event as EditOnPlayerInteractionWithEntityEvent;
                if (!onPlayerInteraction.Sender.TestPlayer(player)) {
                    continue;
                }
                YAction requestedAction = onPlayerInteraction.Action;
                if (requestedAction.ID != action.ID) {
                    continue;
                }
                // A null target never triggers a listener.
                if (targetEntity == null || !onPlayerInteraction.EntityTarget.TestEntityTarget(targetEntity)) {
                    continue;
                }

                eventListener.Trigger(this, player);
            }
        }

        private void OnActStart(Player player, YAction action, Entity targetEntity, float percentdone) {
            OnActEvent(player, action, targetEntity, percentdone, _onActStartListeners);
        }

        private void OnActEnd(Player player, YAction action, Entity targetEntity, float percentdone) {
            OnActEvent(player, action, targetEntity, percentdone, _onActEndListeners);
        }

        private void OnActInterrupted(Player player, YAction action, Entity targetEntity, float percentdone) {
            OnActEvent(player, action, targetEntity, percentdone, _onActInterruptedListeners);
        }

        private void OnActBlocked(Player player, YAction action, Entity targetEntity, float percentdone) {
            OnActEvent(player, action, targetEntity, percentdone, _onActBlockedListeners);
        }

        internal void Simulate() {
            if(!_wasStarted)
                return;
            // The count is taken before the loop, so objects added during an update are first
            // updated on the next Simulate.
            int logicObjectCount = _updatableGameLogicObjects.Count;
            for (int i = 0; i < logicObjectCount; i++) {
                _updatableGameLogicObjects[i].Update();
            }

            // Batches are counted down and run in a first pass and removed in a second, reverse
            // pass, so indices stay valid while running actions. A batch appended while this loop
            // runs is counted down in the same frame, because Count is read again each time.
            for (int i = 0; i < _postponedByGameTimeActions.Count; i++) {
                _postponedByGameTimeActions[i]._time -= YTime.GameDt;
                if (_postponedByGameTimeActions[i]._time <= 0) {
                    ExecuteActions(_postponedByGameTimeActions[i]._actions, g.World.GetEntity(_postponedByGameTimeActions[i]._entity));
                }
            }
            for (int i = 0; i < _postponedByRealTimeActions.Count; i++) {
                _postponedByRealTimeActions[i]._time -= YTime.RealDt;
                if (_postponedByRealTimeActions[i]._time <= 0) {
                    ExecuteActions(_postponedByRealTimeActions[i]._actions, g.World.GetEntity(_postponedByRealTimeActions[i]._entity));
                }
            }
            // Any batch at zero or below has run in the pass above, so each batch runs once before
            // it is removed here.
            for (int i = _postponedByGameTimeActions.Count - 1; i >= 0; i--) {
                if (_postponedByGameTimeActions[i]._time <= 0) {
                    _postponedByGameTimeActions.RemoveAt(i);
                }
            }
            for (int i = _postponedByRealTimeActions.Count - 1; i >= 0; i--) {
                if (_postponedByRealTimeActions[i]._time <= 0) {
                    _postponedByRealTimeActions.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// The new play object is created, reset to defaults, initialised with the world data and
        /// registered. It is started only if Init has already run; otherwise Init starts it.
        /// </summary>
        internal override void AddEditGameLogicObject(EditGameLogicObject eglo, CommonScenarioScripts css,
            WorldData worldData, bool addCloneOfEglo) {

            PlayGameLogicObject pglo = eglo.CreatePlayObject(css, addCloneOfEglo);
            pglo.ResetToDefaultValues();
            pglo.Init(worldData);
            AddPlayGameLogicObject(pglo);
            if( _wasInited ) 
                pglo.Start(_scriptParent, this);
        }

        private void AddPlayGameLogicObject(PlayGameLogicObject pglo) {
            // Objects without a uid get a new allocated Suid before registration, so the uid
            // lookup always has a key.
            if (pglo.Eglo.Uid.IsEmpty) {
                pglo.Eglo.Uid = _AllocateSuid();
            }
            _gameLogicObjects.Add(pglo);
            _gameLogicObjectsByUid[pglo.Eglo.Uid] = pglo;
            if (pglo.HasUpdate())
                _updatableGameLogicObjects.Add(pglo);

            PlayEventListener listener = pglo as PlayEventListener;
            if (listener != null) {
                EditEventListener editListener = listener.EventListener;
                EditOnPlayerInteractionWithEntityEvent interactionEvent = editListener.Event as EditOnPlayerInteractionWithEntityEvent;
                if (interactionEvent != null) {
                    EditOnPlayerInteractionWithEntityEvent.EventType type = interactionEvent.Type;
                    // Damage and destroy listeners go into the start list whatever type they
                    // declare, because OnEntityWasDamaged and OnEntityWasDestroyed report through
                    // OnActStart.
                    if (interactionEvent.Action.ID == EditActionEntityTarget.ActionDamageID ||
                        interactionEvent.Action.ID == EditActionEntityTarget.ActionDestroyID) {
                        type = EditOnPlayerInteractionWithEntityEvent.EventType.ActionStart;
                    }
                    switch (type) {
                        case EditOnPlayerInteractionWithEntityEvent.EventType.ActionStart:
                            _onActStartListeners.Add(listener);
                            break;
                        case EditOnPlayerInteractionWithEntityEvent.EventType.ActionEnd:
                            _onActEndListeners.Add(listener);
                            break;
                        case EditOnPlayerInteractionWithEntityEvent.EventType.ActionInterrupted:
                            _onActInterruptedListeners.Add(listener);
                            break;
                        case EditOnPlayerInteractionWithEntityEvent.EventType.ActionBlocked:
                            _onActBlockedListeners.Add(listener);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the uid is unknown or when the object is not a PlayPlayerRole.
        /// </summary>
        public PlayPlayerRole GetPlayerRole(Suid uid) {
            PlayGameLogicObject returnValue = null;
            if (_gameLogicObjectsByUid.TryGetValue(uid, out returnValue)) {
                return _gameLogicObjectsByUid[uid] as PlayPlayerRole;
            }
            return null;
        }

        /// <summary>
        /// Reads the layout written by SerializeToBinary. The entity format version and the
        /// deserialization scope apply only while reading. Null objects are skipped, and postponed
        /// batches are read only when the stored version is at least 1; otherwise the current lists
        /// are kept.
        /// </summary>
        internal void DeserializeFromBinary(BinaryDeserializer bd, int worldDataVersion, ObjectReadContext context) {
            _entityBinaryFormatVersion = context.FormatVersion;
            InitDeserialization();
            int version = bd.ReadInt();

            int count = bd.ReadInt();
            for (int i = 0; i < count; i++) {
                PlayGameLogicObject pglo = PlayGameLogicObject.Deserialize(bd, worldDataVersion, context, version, this);
                if (pglo != null) {
                    AddPlayGameLogicObject(pglo);
                }
            }

            if (version >= 1) {
                int postponedActionCount = bd.ReadInt();
                _postponedByGameTimeActions = new List<PostponedActions>(postponedActionCount);
                for (int i = 0; i < postponedActionCount; i++) {
                    _postponedByGameTimeActions.Add(PostponedActions.Deserialize(bd, version, this));
                }

                postponedActionCount = bd.ReadInt();
                _postponedByRealTimeActions = new List<PostponedActions>(postponedActionCount);
                for (int i = 0; i < postponedActionCount; i++) {
                    _postponedByRealTimeActions.Add(PostponedActions.Deserialize(bd, version, this));
                }
            }
            FinalizeDeserialization();
            _entityBinaryFormatVersion = null;
        }

        internal void SerializeToBinary(BinarySerializer bs) {
            // Layout version 9 is written first; DeserializeFromBinary uses it to decide which
            // sections follow.
            bs.Write(9);
            bs.Write(_gameLogicObjects.Count);
            for (int i = 0; i < _gameLogicObjects.Count; i++) {
                _gameLogicObjects[i].Serialize(bs);
            }

            bs.Write(_postponedByGameTimeActions.Count);
            for (int i = 0; i < _postponedByGameTimeActions.Count; i++) {
                _postponedByGameTimeActions[i].Serialize(bs);
            }
            bs.Write(_postponedByRealTimeActions.Count);
            for (int i = 0; i < _postponedByRealTimeActions.Count; i++) {
                _postponedByRealTimeActions[i].Serialize(bs);
            }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unknown uid. Resetting happens
        /// even when the enabled state is unchanged, while OnEnable runs only on a real change.
        /// </summary>
        public void SetEnableGameLogic(Suid uid, bool enable, bool resetToDefault) {
            PlayGameLogicObject pglo = _gameLogicObjectsByUid[uid];
            if (resetToDefault) {
                pglo.ResetToDefaultValues();
            }

            if (pglo.Eglo.enabled != enable) {
                pglo.Eglo.enabled = enable;
                pglo.OnEnable(enable);
            }
        }

        /// <summary>
        /// Scans every object linearly and returns a new list, which is empty when no prototype ID
        /// matches.
        /// </summary>
        public List<PlayGameLogicObject> GetPlayGameLogicObjects(AssetID egloType) {
            List<PlayGameLogicObject> returnValues = new List<PlayGameLogicObject>();
            foreach (PlayGameLogicObject gameLogicObject in _gameLogicObjects) {
                if(gameLogicObject.Eglo.Prototype.ID == egloType)
                    returnValues.Add(gameLogicObject);
            }

            return returnValues;
        }

        /// <summary>
        /// Logs an error and returns null when the uid is unknown.
        /// </summary>
        public override EditGameLogicObject GetEditGameLogicObject(Suid uid) {
            PlayGameLogicObject pglo;
            if (!_gameLogicObjectsByUid.TryGetValue(uid, out pglo)) {
                UnityEngine.Debug.LogErrorFormat("EGLO with ID:{0} was not found", uid.Value);
                return null;
            }

            return pglo.Eglo;
        }

        /// <summary>
        /// Actions run in order until the first wait with a positive duration that has actions
        /// after it. The remaining actions are cloned into a batch with that duration, and the loop
        /// stops. For [A, wait 2 real seconds, B, C], A runs now and clones of B and C wait 2 real
        /// seconds. A zero-length or final wait does nothing.
        /// </summary>
        internal void ExecuteActions(EditScriptAction[] editScriptActions, ylands.Entity yObject) {
            for (int i = 0; i < editScriptActions.Length; i++) {
                EditEmptyAction emptyAction = editScriptActions[i] as EditEmptyAction;
                if (emptyAction != null) {
                    EditEmptyAction wait = emptyAction;
                    if (wait.Time.duration > 0 && i + 1 < editScriptActions.Length) {
                        EditScriptAction[] postponed = new EditScriptAction[editScriptActions.Length - i - 1];
                        // The clones are made inside the deserialization scope, so the batch holds
                        // its own copies.
                        InitDeserialization();
                        for (int j = i + 1; j < editScriptActions.Length; j++) {
                            postponed[j - i - 1] = editScriptActions[j].Clone(this);
                        }
                        FinalizeDeserialization();
                        // A null entity is stored as Yuid.Empty; Simulate later passes it to
                        // g.World.GetEntity.
                        Yuid entity = (yObject == null ? ylands.Yuid.Empty : yObject.Uid);
                        PostponedActions newPostponedAction = new PostponedActions(wait.Time.duration, postponed, entity);
                        if (wait.Time.kind == EditTime.Kind.RealTimeSeconds) {
                            _postponedByRealTimeActions.Add(newPostponedAction);
                        }
                        else {
                            _postponedByGameTimeActions.Add(newPostponedAction);
                        }
                        break;
                    }
                } else {
                    editScriptActions[i].Execute(yObject);
                }
            }
        }

        internal override void Delete(EditGameLogicObject eglo) {
            UnityEngine.Debug.LogWarning("Maybe this not works");
            // The indexer throws KeyNotFoundException if the uid is not registered.
            PlayGameLogicObject pglo = _gameLogicObjectsByUid[eglo.Uid];
            _gameLogicObjectsByUid.Remove(eglo.Uid);
            _gameLogicObjects.Remove(pglo);
            _updatableGameLogicObjects.Remove(pglo);
        }

        internal void QuestionPlayer(List<Entity> questioners, bool hideQuestioner, List<Player> responders, 
                string question, EditAskPlayerOption[] options, EditScriptAction[] defaultAction, ylands.Entity triggerEntity) {
            // Questioner names are joined with ", ", so "Ann" and "Bob" give "Ann, Bob". The
            // string stays empty when the list is empty or hideQuestioner is set.
            string mergedQuestioner = string.Empty;
            if (questioners.Count > 0 && !hideQuestioner) {
                mergedQuestioner = questioners[0].NameTr;
                for (int i = 1; i < questioners.Count; i++) {
                    mergedQuestioner += (", " + questioners[i].NameTr);
                }
            }
            foreach (Player responder in responders) {
                PlayerActiveQuestions playerActiveQuestions = GetOrCreatePlayerActiveQuestions(responder);
                EditAskQuestion editAskQuestion = new EditAskQuestion();
                editAskQuestion.Questioner = mergedQuestioner;
                editAskQuestion.Question = question;
                editAskQuestion.Options = options;
                editAskQuestion.DefaultAction = defaultAction;
                editAskQuestion.TriggerEntity = triggerEntity;
                playerActiveQuestions.Questions.Enqueue(editAskQuestion);
                // A question is shown only when it is the head of the queue; later ones wait until
                // earlier answers arrive.
                if (playerActiveQuestions.Questions.Count == 1) {
                    WuAskPlayerQuestion.Fire(responder, editAskQuestion.Questioner, editAskQuestion.Question);
                }
            }
        }

        private PlayerActiveQuestions GetOrCreatePlayerActiveQuestions(Player player) {
            PlayerActiveQuestions playerActiveQuestions;
            if (!_playerActiveQuestions.TryGetValue(player, out playerActiveQuestions)) {
                playerActiveQuestions = new PlayerActiveQuestions();
                _playerActiveQuestions[player] = playerActiveQuestions;
            }
            return playerActiveQuestions;
        }

        /// <summary>
        /// Dequeue throws InvalidOperationException if this player has no pending question. The
        /// chosen actions run directly with the question's trigger entity, and then the next queued
        /// question, if any, is shown.
        /// </summary>
        internal void ResponseFromPlayer(Player responder, string answer) {
            PlayerActiveQuestions playerActiveQuestions = GetOrCreatePlayerActiveQuestions(responder);
            EditAskQuestion question = playerActiveQuestions.Questions.Dequeue();
            EditScriptAction[] actionsToExecute = question.GetAction(answer);
            foreach (EditScriptAction editScriptAction in actionsToExecute) {
                editScriptAction.Execute(question.TriggerEntity);
            }
            if (playerActiveQuestions.Questions.Count >= 1) {
                EditAskQuestion nextQuestion = playerActiveQuestions.Questions.Peek();
                WuAskPlayerQuestion.Fire(responder, nextQuestion.Questioner, nextQuestion.Question);
            }
        }
    }
}
