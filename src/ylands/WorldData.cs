using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using ylands.persistence;
using System.Linq;
using System.Threading;

namespace ylands
{
public sealed class WorldData
{
    #region Events 

     /// <summary>
    /// Notification when an entity moved
    /// </summary>
    public System.Action<Entity, Vector3> OnEntityMoved = delegate { };

    /// <summary>
    /// Notification when an entity was rotated
    /// </summary>
    public System.Action<Entity> OnEntityRotated = delegate { };

    /// <summary>
    /// Notification when an entity was spawned in the world
    /// </summary>
    public System.Action<Entity> OnEntitySpawned = delegate { };

    /// <summary>
    /// Notification when an entity was despawned from the world
    /// </summary>
    public System.Action<Entity> OnEntityDespawned = delegate { };

    /// <summary>
    /// Notification when an entity got its go (the visible gameplay assets) instatiated
    /// </summary>
    public System.Action<Entity> OnEntityGoAssigned = delegate { };

    /// <summary>
    /// Notification when an entity stopped having go (the visible gameplay assets)
    /// </summary>
    public System.Action<Entity> OnEntityGoRemoved = delegate { };

    /// <summary>
    /// Notification when an entity was destroyed
    /// </summary>
    public System.Action<Entity, DamageInstance> OnEntityDestroyed = delegate { };

    /// <summary>
    /// Notification when an entity was damaged
    /// </summary>
    public System.Action<Entity, DamageInstance> OnEntityDamaged = delegate { };
    
    public delegate void OnSoundPlayed(Vector3 pos, AudioReference.AudioStrenghtType strength, Entity source);

    /// <summary>
    /// Notification when an sound was played (animals eventually moved towards it)
    /// </summary>
    public OnSoundPlayed OnSimulateSound = delegate { };
    
    /// <summary>
    /// Notification when new entities were created, along with their Yuids.
    /// </summary>
    public System.Action<List<Tuple<Entity, Yuid>>> OnProcessNewEntities = delegate {  };
    
    /// <summary>
    /// Notification when new units were created, along with their Yuids.
    /// </summary>
    public System.Action<List<Tuple<Unit, Yuid>>> OnProcessNewUnits = delegate {  };
    #endregion

    #region World state

    public TerrainEngine.WorldEngine Engine;
    public HeatSimulation _heatSimulation;
    public WorkstationSimulation _workstationSimulation;
    public EnergySimulation _energySimulation;
    public ylands.scripts.PlayScenarioScripts _scenarioData;
    public CAnimalManager _animalSimulation;
    public ExplosiveSimulation _explosiveSimulation;
    public Dictionary<Yuid, Item> _items;
    public Dictionary<Yuid, Entity> _entities;
    public int _replicateEntities;
    public int _replicateBlueprints;
    public Dictionary<Yuid, Unit> _units;
    public Dictionary<Yuid, Player> _players;
    public LongMap<WorldBlockData> _blocks;
    public Dictionary<Yuid, StructureBlueprint> _blueprints;
    public Dictionary<VectorI2, MapBlockDataVersion> _mapVersions;
    public List<Player> PlayersWithGo;
    public float WorldArea;
    private int _lastYuid;
    private int _nextLockId;
    public WorldTime Time;
    public float GameTimeScale;
    public double TotalElapsedGameTimeSeconds;
    public double TotalElapsedRealTimeSeconds;
    public float GameTimeSeconds;
    public float RealTimeSeconds;
    public AIDirectorData _aiDirectorData;
    public readonly ObjectReadContext MpReplicateReadContext;
    public readonly ObjectReadContext CloneSubobjectsReadContext;
    public int RandomEncounterGeneratedCount;
    private WorldSaveStats _saveStats;
    private Dictionary<LockKeyPair, uint> _lockKeyPairToLockId;
    public TerrainEngine.TerrainInformation TerrainInfo;
    private bool _spooling;
    public FloatPriorityQueue<TimerCompletionData> _gameTimeTimers;
    public FloatPriorityQueue<TimerCompletionData> _realTimeTimers;
    private FloatPriorityQueue<Callback> _transientCallbacks;
    #endregion

    // Id for the the next player that requests an connection token
    private byte _nextTransientPackedPlayerId = 1;
    
    // Array that contains the players for each transiend id
    private Player[] _playerByTransientId = new Player[256];
    
    // Entities that have changed
    public List<Entity> _dirtyEntities = new List<Entity>();
    private List<int> _freeSyncedXformIds = new List<int>();
    private int _nextFreeSyncherXformId = 1;
    private Dictionary<int, SynchronizedTransform> _synchronizedTransforms = new Dictionary<int, SynchronizedTransform>();
    
    // This dirtied entities
    public List<Tuple<Entity, Yuid>> _newEntities = new List<Tuple<Entity, Yuid>>();
    
    // This dirtied units
    public List<Tuple<Unit, Yuid>> _newUnits = new List<Tuple<Unit, Yuid>>();
    
    private List<Entity> _spooledWuCreateTargets = new List<Entity>();
    
    public WorldData(YlandSettings settings)
    {
        TerrainInfo = TerrainEngine.TerrainInformation.Instance;
        Settings = settings;
        MpReplicateReadContext = new ObjectReadContext(ObjectSerializationFlags.SubobjectsAsReferences | ObjectSerializationFlags.MpReplicate, this);
        CloneSubobjectsReadContext = new ObjectReadContext(ObjectSerializationFlags.ClearUids, this);
        _workstationSimulation = new WorkstationSimulation(this);
        _energySimulation = new EnergySimulation(this);
        _scenarioData = new ylands.scripts.PlayScenarioScripts();
        _heatSimulation = new HeatSimulation(this);
        _animalSimulation = new CAnimalManager(this);
        _explosiveSimulation = new ExplosiveSimulation(this);
        Initialize();
    }

    /// <summary>
    /// The settings you initialized this object with (if you didn't provide settings it used it's own defaults)
    /// </summary>
    public YlandSettings Settings { get; private set; }
    
    
    #region Properties (public)

    /// <summary>
    /// Version of the save data this World was loaded from
    /// </summary>
    public int WorldDataVersion { get; private set; }
    
    /// <summary>
    /// Is the world simulation running?
    /// </summary>
    public bool bSimulating { get; private set; }
    
    
    /// <summary>
    /// The data source of the world
    /// </summary>
    public DataSource DB 
    {
        get { return Settings.DB; }
    }

    
    /// <summary>
    /// Write context to be used when serializing world data for multiplayer replication messages
    /// </summary>
    public ObjectWriteContext MpReplicateWriteContext
    {
        get { return _mpWriteContext; }
    }
    
    /// <summary>
    /// Write context that clears Yuids when serializing struct to create a prefab type file
    /// </summary>
    public ObjectWriteContext CloneSubobjectsWriteContext
    {
        get { return _cloneWriteContext; }
    }
    
    /// <summary>
    /// Game time in hours since midnight.
    /// </summary>
    public float GameTimeHours {
        get { return GameTimeSeconds / 3600f; }
    }
    
    /// <summary>
    /// Gets the world time, in real time seconds or in game time hours.
    /// </summary>
    public float GetTime(ylands.TimeUnit unit) {
        return unit == ylands.TimeUnit.RealSeconds ? RealTimeSeconds : GameTimeHours;
    }

    /// <summary>
    /// The most recently allocated Yuid
    /// </summary>
    public uint NextYuid
    {
        get {
            return (uint)_lastYuid;
        }
    }
    #endregion

    #region Public Methods
    
    public void _ToggleReplication(bool enabled)
    {
        _ModReplicationCounters(enabled ? +1 : -1);
    }
    
    /// <summary>
    /// Replication is a nesting counter; it counts as on while it is above zero, so every enable
    /// must be paired with a disable.
    /// </summary>
    public void _ModReplicationCounters(int mod)
    {
        _replicateEntities += mod;
        _replicateBlueprints += mod;
    }

    public void _SetReplicationCounters(int value)
    {
        _replicateEntities = value;
        _replicateBlueprints = value;
    }
    
    public Player LookupPlayer(TransientPlayerId id)
    {
        return _playerByTransientId[id.Value];
    }

    /// <summary>
    /// Transient ids are a byte starting at 1 and are not reused after a player leaves; past 255
    /// the byte wraps back to 1.
    /// </summary>
    public void _addPlayer(Player player)
    {
        _players.Add(player.Uid, player);
        byte id;
        id = _nextTransientPackedPlayerId++;
        if (_nextTransientPackedPlayerId == 0)
            _nextTransientPackedPlayerId = 1;
        player.TransientId = new TransientPlayerId(id);
        _playerByTransientId[player.TransientId.Value] = player;
    }

    /// <summary>
    /// Clears the transient id slot even if the player was not registered; only the missing
    /// registration is logged.
    /// </summary>
    public void _deletePlayer(Player player)
    {
        if(!_players.Remove(player.Uid)) Debug.LogErrorFormat("invalid remove {0}", player);
        _playerByTransientId[player.TransientId.Value] = null;
        player.TransientId = new TransientPlayerId();
    }

    public void RandomEncounterGenerated()
    {
        System.Threading.Interlocked.Increment(ref RandomEncounterGeneratedCount);
    }
    
    /// <summary>
    /// This gets called with the Yuid of every object from the server so we need to keep our list of generated Yuids
    /// in sync with the server, to avoid generating the same Yuid twice.
    /// </summary>
    public void _ClientNotifyUsedYuid(uint uid)
    {
        // Only moves forward, so later local allocations never reuse a Yuid the server already
        // handed out.
        _lastYuid = (int)Math.Max(uid, (uint)_lastYuid);
    }
    
    public void EntityMoved(Entity entity, Vector3 oldPosition) {
        OnEntityMoved(entity, oldPosition);
    }

    public void EntitySpawned(Entity entity) {
        OnEntitySpawned(entity);
    }

    public void EntityDespawned(Entity entity) {
        OnEntityDespawned(entity);
    }

    public void AddUnit(Yuid guid, Unit unit) {
        _units[guid] = unit;
        _newUnits.Add(Tuple.Create(unit, guid));
    }

    /// <summary>
    /// Simulates a sound, so animals can be recruited from nearby distances.
    /// </summary>
    /// <param name="position">The position of the sound throughout the game world.</param>
    /// <param name="strength">The strength of the noise (should be same as the sound cue).</param>
    /// <param name="optSource">The Entity that sent the initial sound wave out.</param>
    public void SimulateSound(Vector3 position, AudioReference.AudioStrenghtType strength, Entity optSource)
    {
        OnSimulateSound(position, strength, optSource);
    }

    public void RemoveUnit(Yuid guid) {
        _units.Remove(guid);
    }
    
    public WorldBlockData GetBlockData(VectorI3 blockPosition, bool bCreateIfMissing) {
        return GetBlockData(TerrainEngine.BlockCoordinatePacker.Pack(blockPosition), bCreateIfMissing);
    }

    public WorldBlockData GetBlockData(long packedCoordinate, bool bCreateIfMissing) {
        WorldBlockData block;
        if (!_blocks.TryGetValue(packedCoordinate, out block)) {
            if (bCreateIfMissing) {
                _blocks[packedCoordinate] = block = new WorldBlockData(this, TerrainEngine.BlockCoordinatePacker.Unpack(packedCoordinate));
            }
        }
        return block;
    }
    
    /// <summary>
    /// Keeps a block or unit when its largest axis distance to center is within radius (a box
    /// test). Every block visited, kept or dropped, is marked as having processed its generated spawns.
    /// </summary>
    public void _PurgeWorldOutOfPerimeter(VectorI3 center, int radius)
    {
        var newDict = new LongMap<WorldBlockData>();
        foreach (var kv in _blocks) {
            var blockPos = TerrainEngine.BlockCoordinatePacker.Unpack(kv.Key);
            var distance = blockPos - center;
            distance.x = Mathf.Abs(distance.x);
            distance.y = Mathf.Abs(distance.y);
            distance.z = Mathf.Abs(distance.z);
            int dist = Math.Max(Math.Max(distance.x, distance.y), distance.z);
            if (dist <= radius) {
                newDict[kv.Key] = kv.Value;
            }
            kv.Value.bGeneratedSpawnsProcessed = true;
        }
        _blocks = newDict;

        var newUnits = new Dictionary<Yuid, Unit>();
        foreach (var kv in _units) {
            var blockPos = TerrainInfo.GetBlockFromWorldPosition(kv.Value.Position);
            var distance = blockPos - center;
            distance.x = Mathf.Abs(distance.x);
            distance.y = Mathf.Abs(distance.y);
            distance.z = Mathf.Abs(distance.z);
            int dist = Math.Max(Math.Max(distance.x, distance.y), distance.z);
            if (dist <= radius) {
                newUnits[kv.Key] = kv.Value;
            }
        }
        _units = newUnits;
    }
    
    public StructureBlueprint GetBlueprint(Yuid id) {
        StructureBlueprint val;
        _blueprints.TryGetValue(id, out val);
        return val;
    }
    
    public Item GetItem(Yuid id) {
        Item val;
        _items.TryGetValue(id, out val);
        return val;
    }

    public Entity GetEntity(Yuid id) {
        Entity val;
        _entities.TryGetValue(id, out val);
        return val;
    }

    public Entity GetObject(Yuid id) {
        return GetEntity(id);
    }
    #endregion
    #region Initialization

    void Initialize() {
        _blocks = new LongMap<WorldBlockData>();
        _units = new Dictionary<Yuid, Unit>();
        _players = new Dictionary<Yuid, Player>();
        _items = new Dictionary<Yuid, Item>();
        _entities = new Dictionary<Yuid, Entity>();
        _blueprints = new Dictionary<Yuid, StructureBlueprint>();
        _mapVersions = new Dictionary<VectorI2, MapBlockDataVersion>();
        _lastYuid = 1;  // Start from 1, since 0 is reserved
        _nextLockId = 1;
        _aiDirectorData = new AIDirectorData();
        GameTimeSeconds = 0;
        // The start time is 30 seconds past midnight; the 0 written just before is overwritten.
        GameTimeSeconds = 30.0f;
        RealTimeSeconds = 0;
        _realTimeTimers = new FloatPriorityQueue<TimerCompletionData>();
        _gameTimeTimers = new FloatPriorityQueue<TimerCompletionData>();
        _transientCallbacks = new FloatPriorityQueue<Callback>();
        PlayersWithGo = new List<Player>();
        // A new world is saved in the latest format; FromBytes overwrites this with the version
        // that was loaded.
        WorldDataVersion = BinaryFormatVersion; //So that on save, the latest version is used.
    }
    #endregion
    
    #region Yuid

    /// <summary>
    /// Raises the counter above a lock id already in use, so allocation never returns that id
    /// again.
    /// </summary>
    public void _UpdateLockId(int existingLockId) {
        _nextLockId = Mathf.Max(_nextLockId, existingLockId + 1);
    }
    
    /// <summary>
    /// Interlocked makes lock id allocation atomic; Yuid allocation is not interlocked.
    /// </summary>
    public uint _AllocateLockId() {
        return (uint)Interlocked.Increment(ref _nextLockId);
    }

    public void _ClientIncrementNextLockId(uint uid) {
        _nextLockId = (int)Math.Max(uid, (uint)_nextLockId);
    }
    
    /// <summary>
    /// Allocated a new Yuid to assign to an object
    /// </summary>
    public Yuid _AllocateYuid() {
        // Pre-increment: the first Yuid handed out is 2, because _lastYuid starts at 1 and 0 is
        // reserved.
        return new Yuid((uint)(++_lastYuid));
    }
    /// <summary>
    /// Allocates a range of Yuids and returns the first one
    /// </summary>
    public Yuid _AllocateYuids(int count) {
        // Reserves count consecutive Yuids and returns the lowest. With _lastYuid 10 and count 3,
        // it returns 11 and _lastYuid becomes 13.
        int yuid = _lastYuid += count;
        int firstUsedYuid = yuid - count + 1;
        return new Yuid((uint)firstUsedYuid);
    }
    #endregion

    #region Runtime component handling
    
    /// <summary>
    /// Called from Entity.AddToWorld.
    /// </summary>
    public void _registerRuntimeEntity(Entity entity)
    {
        // Duplicate Yuids throw for entities and items; blueprints only log and return false.
        if (_entities.ContainsKey(entity.Uid)) {
            var err = "Adding entity with existing Yuid. New: " + entity + " vs Old: " + _entities[entity.Uid];
            throw new System.Exception(err);
        }
        _entities[entity.Uid] = entity;
        _newEntities.Add(Tuple.Create(entity, entity.Uid));
        // Queued for a create event; EndSpoolingEntityCreateEvents fires and clears this list,
        // whether or not spooling was begun.
        _spooledWuCreateTargets.Add(entity);
    }

    /// <summary>
    /// Called from Entity.RemoveFromWorld.
    /// </summary>
    public void _unregisterRuntimeEntity(Entity entity)
    {
        bool removed = _entities.Remove(entity.Uid);
        if (!removed)
            throw new System.Exception("Removing non-existent entity: " + entity);
        if (_replicateEntities > 0)
            WuEntityDestroy.Fire(entity);        
    }

    /// <summary>
    /// Called from Item.AddToWorld.
    /// </summary>
    public void _registerRuntimeItem(Item item)
    {
        if (_items.ContainsKey(item.Uid)) {
            var err = "Adding item with existing Yuid. New: " + item + " vs Old: " + _items[item.Uid];
            throw new System.Exception(err);
        }
        _items[item.Uid] = item;
    }

    /// <summary>
    /// Called from Item.RemoveFromWorld.
    /// </summary>
    public void _unregisterRuntimeItem(Item item)
    {
        if (!_items.Remove(item.Uid))
            throw new System.Exception("Removing non-existent item: " + item);
    }

    public bool _registerRuntimeBlueprint(StructureBlueprint blueprint)
    {
        bool added = !_blueprints.ContainsKey(blueprint.Uid);
        if (added)
            _blueprints[blueprint.Uid] = blueprint;
        if (added) {
            if (_replicateBlueprints > 0)
                WuBlueprintCreate.Fire(blueprint);
        } else {
            Debug.LogError("GUID conflict when adding item. New: " + blueprint + " vs Old: " + _blueprints[blueprint.Uid]);
        }
        return added;
    }

    public bool _unregisterRuntimeBlueprint(StructureBlueprint blueprint)
    {
        bool exists = _blueprints.Remove(blueprint.Uid);
        if (exists) {
            if (_replicateBlueprints > 0)
                WuBlueprintDestroy.Fire(blueprint);
        } else {
            Debug.LogError("Removing non-existent item: " + blueprint);
        }
        return exists;
    }

    /// <summary>
    /// Size statistics of the last save or load.
    /// </summary>
    public WorldSaveStats SaveStats
    {
        get { return _saveStats; }
    }
    #endregion
    #region Timers

    /// <summary>
    /// Manage timed transient callbacks.  Use this for a simple few-second-delay callback in a plausible
    /// scenario where the world may exit before the timer has completed; e.g. in a mod.
    /// </summary>
    public int AddTransientCallback(float executeInSeconds, Callback callback)
    {
        return _transientCallbacks.Enqueue(executeInSeconds + RealTimeSeconds, callback);
    }

    public void CancelTransientCallback(int handle)
    {
        _transientCallbacks.RemoveElement(handle);
    }
    #region Start timer

    /// <summary>
    /// Starts a timer.
    /// </summary>
    /// <param name="duration">The duraction in real time seconds or game time hours.</param>
    /// <param name="timeUnit">The time unit for the duration (RealTime, GameTime).</param>
    /// <param name="completionData">The data to be completed when the duration is reached.</param>
    /// <returns>A handle to the timer. Use this handle to ChangeTimerDuration or CancelTimer.</returns>
    public TimerHandle StartTimer(float duration, TimeUnit timeUnit, TimerCompletionData completionData)
    {
        if (g.IsClient)
            Debug.LogError("start timer on client");

        float priority = 0f;
        int internalHandle = 0;
        if (timeUnit == TimeUnit.GameHours)
        {
            // Game time durations are in hours and queue priorities are in seconds: 2 hours
            // starting at GameTimeSeconds 30 gives priority 7230.
            priority = duration * 3600f + GameTimeSeconds;
            internalHandle = _gameTimeTimers.Enqueue(priority, completionData);
        }
        else
        {
            priority = duration + RealTimeSeconds;
            internalHandle = _realTimeTimers.Enqueue(priority, completionData);
            // The sign on the returned handle determines the time domain.
            internalHandle = ~internalHandle;
        }

        return new TimerHandle() { Value = internalHandle };
    }   
    #endregion

    #region Change timer
    
    public bool ChangeTimerDuration(TimerHandle handle, float duration)
    {
        if (g.IsClient)
            Debug.LogError("change timer on client");

        float priority = 0f;
        bool success = false;
        // Handle 0 matches neither domain and is reported as invalid.
        if (handle.Value > 0)
        {
            // game time
            priority = duration * 3600f + GameTimeSeconds;
            success = _gameTimeTimers.TryChangeElementPriority(handle.Value, priority);
        }
        else if (handle.Value < 0)
        {
            // real time
            priority = duration + RealTimeSeconds;
            success = _realTimeTimers.TryChangeElementPriority(~handle.Value, priority);
        }

        if (!success)
        {
            Debug.LogError("changing invalid timer handle");
        }

        return success;
    }

    #endregion

    #region Cancel timer
    public bool CancelTimer(TimerHandle handle)
    {
        if (g.IsClient)
            Debug.LogError("cancel timer on client");

        bool success = false;
        if (handle.Value > 0)
        {
            success = _gameTimeTimers.TryRemoveElement(handle.Value);
        }
        else if (handle.Value < 0)
        {
            success = _realTimeTimers.TryRemoveElement(~handle.Value);
        }

        if (!success)
        {
            Debug.LogError("deleting invalid timer handle");
        }

        return success;
    }
    #endregion

    public bool GetTimerData(TimerHandle handle, out float remainingTime, out TimeUnit timeUnit, out TimerCompletionData data)
    {
        bool success = false;
        float priority;
        if (handle.Value > 0)
        {
            // game time
            timeUnit = TimeUnit.GameHours; 
            success = _gameTimeTimers.TryGetElementData(handle.Value, out priority, out data);
            // Converts the stored seconds back to game hours so the value matches the StartTimer
            // unit. If the lookup fails, this is computed from whatever priority the queue
            // returned.
            remainingTime = (priority - GameTimeSeconds) / 3600f;
            return success;
        }
        else if (handle.Value < 0)
        {
            // real time
            timeUnit = TimeUnit.RealSeconds;
            success = _realTimeTimers.TryGetElementData(~handle.Value, out priority, out data);
            remainingTime = priority - RealTimeSeconds;
            return success;
        }
                
        // e.g. invalid handle
        remainingTime = 0f;
        timeUnit = TimeUnit.GameHours;
        data = new TimerCompletionData();
        return false;
    }

    #region Timer completion

    /// <summary>
    /// Runs at most nMaxProcessed due timers per call; any left over wait for the next call. Stops
    /// at the first timer that is not due yet.
    /// </summary>
    private void ExecuteCompletionActions(FloatPriorityQueue<TimerCompletionData> timers, float now, int nMaxProcessed)
    {
        int processed = 0;
        TimerCompletionData data = default(TimerCompletionData);
        while (timers.Count > 0)
        {
            float priority = timers.PeekMinUnchecked(out data);

            if (priority <= now)
            {
                timers.DequeueUnchecked();
                TimerCompletionData.Complete(ref data);

                if (++processed >= nMaxProcessed)
                    break;
            }
            else
            {
                break;
            }
        }
    }
    
    
    /// <summary>
    /// Executes the transient callbacks that are due.
    /// </summary>
    public void _CompleteTransientTimers()
    {
        float priority;
        Callback cb;
        float now = RealTimeSeconds;
        
        while (_transientCallbacks.Count > 0)
        {
            priority = _transientCallbacks.PeekMinUnchecked(out cb);
            if (priority <= now)
            {
                _transientCallbacks.DequeueUnchecked();
                cb.Invoke();
            }
            else
            {
                break;
            }
        }
    }

    public void _CompleteTimers()
    {
        // Each domain is capped at 10 completions per call.
        ExecuteCompletionActions(_realTimeTimers, RealTimeSeconds, 10);

        ExecuteCompletionActions(_gameTimeTimers, GameTimeSeconds, 10);
    }
    #endregion
    #endregion
    #region Synchronized transforms

    public void DispatchEntityPropertyUpdates()
    {
        DispatchEntityPropertyUpdates(_dirtyEntities);
    }

    /// <summary>
    /// Dispatches only entities that still have dirty property bits and resets those bits. Entities
    /// dirtied during the loop are not dispatched and are lost by the Clear.
    /// </summary>
    private void DispatchEntityPropertyUpdates(List<Entity> dispatchList)
    {
        int itemCount = dispatchList.Count;
        for (int i = 0; i < itemCount; i++)
        {
            var entity = dispatchList[i];
            if (entity._dirtyProperties != 0UL)
            {
                var update = entity.CreatePropertyUpdate();
                WorldUpdate.Dispatch(update);
                entity._dirtyProperties = 0UL;
            }
        }
        
        if (itemCount != dispatchList.Count)
            Debug.LogError("entities dirtied while dispatching update?");
        dispatchList.Clear();
    }

    /// <summary>
    /// Begin batching create events as opposed to firing them, to avoid cascading events on compound events. 
    /// </summary>
    public bool BeginSpoolingEntityCreateEvents()
    {
        if (!_spooling)
        {
            _spooling = true;
            return true;
        }
        return false;
    }

    public void EndSpoolingEntityCreateEvents(bool topLevel)
    {
        if (topLevel)
        {
            if (_replicateEntities > 0)
            {
                // Fires in reverse order of registration.
                for (int i = _spooledWuCreateTargets.Count - 1; i >= 0; --i)
                    WuEntityCreate.Fire(_spooledWuCreateTargets[i], EntityActivationFlags.None);
            }
            
            _spooling = false;
            _spooledWuCreateTargets.Clear();
        }
    }

    #endregion

    #region Simulation
    
    public void StartSimulation()
    {
        if (bSimulating)
            return;
        bSimulating = true;
        _workstationSimulation.StartSimulation();
        _energySimulation.StartSimulation();
        _heatSimulation.StartSimulation();
        // Dirty entities collected before start are dropped so no updates are dispatched for them.
        _dirtyEntities.Clear();
        _animalSimulation.StartSimulation();
        _explosiveSimulation.StartSimulation();        
    }
    
    public void StopSimulation()
    {
        if (!bSimulating)
            return;
        bSimulating = false;
        _workstationSimulation.StopSimulation();
        _energySimulation.StopSimulation();
        _heatSimulation.StopSimulation();
        _animalSimulation.StopSimulation();
        _explosiveSimulation.StopSimulation();
    }
    #endregion
    #region Diagnostics

    /// <summary>
    /// Get a human-readable summary of the world.
    /// </summary>
    /// <returns>A human-readable summary of the world.</returns>
    public string GetStatString() {
        var blocks = new List<Tuple<VectorI3, WorldBlockData>>();
        foreach (var kv in _blocks) blocks.Add(Tuple.Create(TerrainEngine.BlockCoordinatePacker.Unpack(kv.Key), kv.Value));
        var cmp = new VectorI3Comparison();
        blocks.Sort((x, y) => cmp.Compare(x._1, y._1));
        var ob = new StringBuilder();
        ob.AppendFormat(
            "World: {0}entities ({1} units (animals and vehicles), {2} players) in {3} blocks:",
            _entities.Count, _units.Count, _players.Count, blocks.Count
        ).AppendLine();

        foreach (var block in blocks) ob.AppendLine(block._2.GetStatString());
        return ob.ToString();
    }

    /// <summary>
    /// Get statistics about the world.
    /// </summary>
    /// <param name="entities">Receives total non-unit entity count.</param>
    /// <param name="units">Receives unit count.</param>
    /// <param name="characters">Receives character count.</param>
    /// <param name="blocks">Receives block count.</param>
    /// <param name="bytes">Receives serialized size of world in bytes.</param>
    public void GetStats(
        out int entities, out int units, out int characters, out int blocks, out int bytes
    ) {
        entities = units = characters = blocks = bytes = 0;
        var all_blocks = new List<Tuple<VectorI3, WorldBlockData>>();
        foreach (var kv in _blocks)
            all_blocks.Add(Tuple.Create(TerrainEngine.BlockCoordinatePacker.Unpack(kv.Key), kv.Value));

        bytes = SaveStats.TotalBytes;
        foreach (var block in all_blocks) {
            entities += block._2._entities.Count;
        }
        characters = _players.Count;
        units      = _units.Count;
        blocks     = all_blocks.Count;
    }

    /// <summary>
    /// Create a multi-section dump of the current state of the game world.
    /// Contains UIDs, location and shallow toString for items and game objects.
    /// </summary>
    public string Dump() {
        var sb = new StringBuilder();
        sb.AppendLine("ObjectManager dump");
        sb.AppendLine("Items:");
        sb.AppendLine("----------------------------");

        var items = _items.ToList();
        items.SortBy(x => x.Key);
        foreach (var item in items) {
            sb.AppendFormat(" {0} {1}", item.Key, item.Value).AppendLine();
        }

        sb.AppendLine("Entities:");
        sb.AppendLine("----------------------------");
        var objs = _entities.ToList();
        objs.SortBy(x => x.Key);
        foreach (var obj in objs) {
            sb.AppendFormat(" {0} {1}", obj.Key, obj.Value).AppendLine();
        }
        return sb.ToString();
    }
    #endregion
    
    #region Synchronized Transforms

    /// Because references to the entity transform could change (e.g. on gpu upload) independent
    ///  of the primary Entity, it is necessary to refer to them indirectly.
    public Transform GetSynchronizedTransform(int id)
    {
        SynchronizedTransform entry;
        entry = default(SynchronizedTransform);
        if(_synchronizedTransforms.TryGetValue(id, out entry))
        {
            return entry.Getter(entry.UserData);
        }
        else
        {
            Debug.LogErrorFormat("Getting SynchronizedTransform with unknown id {0}", id);
            return null;
        }
    }
    
    /// Because references to the entity transform could change (e.g. on gpu upload) independent
    ///  of the primary Entity, it is necessary to refer to them indirectly.
    public int AddSynchronizedTransform(System.Func<object, Transform> getter, object userdata)
    {
        int id = 0;
        // Freed ids are reused last in, first out; ids are returned to the pool only on the
        // master.
        if(_freeSyncedXformIds.Count > 0)
        {
            id = _freeSyncedXformIds.Back();
            _freeSyncedXformIds.PopBack();
        }
        else
        {
            id = _nextFreeSyncherXformId++;
        }
        
        _synchronizedTransforms[id] = new SynchronizedTransform
        {
            Getter = getter,
            UserData = userdata
        };
        return id;
    }

    /// Because references to the entity transform could change (e.g. on gpu upload) independent
    ///  of the primary Entity, it is necessary to refer to them indirectly.
    /// Sets a synchronized transform that may have been created externally.
    /// You usually want to use AddSynchronizedTransform instead.
    public void SetSynchronizedTransform(int id, System.Func<object, Transform> getter, object userdata)
    {
        if(_synchronizedTransforms.ContainsKey(id))
        {
            Debug.LogErrorFormat("Overwriting synchronizedTransform with id {0}", id);
        }
        
        _synchronizedTransforms[id] = new SynchronizedTransform
        {
            Getter = getter,
            UserData = userdata
        };
    }

    /// Because references to the entity transform could change (e.g. on gpu upload) independent
    ///  of the primary Entity, it is necessary to refer to them indirectly.
    public void RemoveSynchronizedTransform(int id)
    {
        if(_synchronizedTransforms.Remove(id))
        {
            if(g.IsMaster)
                _freeSyncedXformIds.Add(id);
        }
        else
        {
            Debug.LogErrorFormat("Removing SynchronizedTransform with unknown id {0}", id);
        }
    }
    #endregion

    #region Server utility methods
    public static void ClearAllPlayers(WorldData word)
    {
        var tmp = new List<Player>(word._players.Values);
        foreach(var p in tmp)
            p.RemoveFromWorld();
    }
    #endregion

    /// <summary>
    /// Each lock and key pair gets one lock id, allocated on first request and reused afterward;
    /// the map exists only at runtime and is not saved.
    /// </summary>
    internal uint TranslateLockAndKeyEntitiesToLockId(Yuid lockUid, Yuid keyUid)
    {
        if(_lockKeyPairToLockId == null)
            _lockKeyPairToLockId = new Dictionary<LockKeyPair, uint>();

        LockKeyPair pair = new LockKeyPair(lockUid, keyUid);

        uint lockId;
        if(!_lockKeyPairToLockId.TryGetValue(pair, out lockId))
        {
            lockId = _AllocateLockId();
            _lockKeyPairToLockId[pair] = lockId;
        }
        
        return lockId;
    }
    
    #region Serialization

    public byte[] ToBytes()
    {
        return ToBytes(new ObjectWriteContext(ObjectSerializationFlags.None));
    }
    
    /// <summary>
    /// Writes the layout FromBytesV0 reads for the current version. Players and units are written
    /// as zero counts, so they are never stored in this format.
    /// </summary>
    public byte[] ToBytes(ObjectWriteContext context) {
        context.ClearSizeStats();
        _saveStats = new WorldSaveStats();
        var bw = new BinarySerializer();
        // Each rollback marks a section start, so that position minus rollback gives the bytes
        // charged to that statistic.
        int rollback = bw.Position;
        bw.Write(BinaryFormatVersion);
        bw.Write(WorldArea);
        bw.Write((Int32)_lastYuid);
        bw.Write((Int32)_nextLockId);
        bw.Write((Int32)RandomEncounterGeneratedCount);
        bw.Write(GameTimeSeconds);
        _saveStats.MiscBytes += bw.Position - rollback;

        rollback = bw.Position;
        bw.Write((Int32)0);
        _saveStats.PlayerBytes += bw.Position - rollback;

        rollback = bw.Position;
        bw.Write((Int32)0);
        _saveStats.UnitBytes += bw.Position - rollback;

        bw.Write(_blocks.Count);
        foreach (var blockKv in _blocks) {
            bw.Write(blockKv.Value.Position);

            // Placeholder for the block length; WriteAt fills it in after the block is serialized.
            // FromBytesV0 uses it to skip broken blocks.
            bw.Write((Int32) 0);

            int blockStart = bw.Position;
            blockKv.Value.Serialize(bw, context);
            int lenChunks = bw.Position - blockStart;
            // The length prefix is the 4 bytes just before blockStart, which is where the
            // placeholder Int32 was written.
            bw.WriteAt(blockStart - 4, lenChunks);

            var blockStats = blockKv.Value.SaveStats;
            _saveStats.BlockEntityBytes += blockStats.EntityBytes;
            _saveStats.TerrainBytes += blockStats.TerrainBytes;
        }
        
        // Write blueprints.
        rollback = bw.Position;
        bw.Write(_blueprints.Values.Count);
        foreach (var blueprint in _blueprints.Values) {
            blueprint.SerializeToBinary(bw, context);
        }
        _saveStats.Blueprints = bw.Position - rollback;

        rollback = bw.Position;
        _energySimulation.SerializeToBinary(bw, context);
        _saveStats.Energy = bw.Position - rollback;
        
        rollback = bw.Position;
        _explosiveSimulation.SerializeToBinary(bw, context);
        _saveStats.Explosives = bw.Position - rollback;
        
        rollback = bw.Position;
        _scenarioData.SerializeToBinary(bw);
        _saveStats.Scenario = bw.Position - rollback;
        
        bw.Write(_aiDirectorData.TimeOfLastAnimalAttack);
        bw.Write(_aiDirectorData.CurrentChanceOfAnimalAttack);
        bw.Write(GameTimeScale);

        bw.Write(_mapVersions.Count);
        foreach (var kv in _mapVersions)
        {
            bw.Write(kv.Key.x);
            bw.Write(kv.Key.y);                
            bw.Write(kv.Value.Version);
        }
        
        if (context.IsMpReplicate)
        {
            // Only multiplayer replication writes dump size statistics.
            context.DumpSizeStats(_saveStats.BlockEntityBytes + _saveStats.UnitBytes + _saveStats.PlayerBytes);
        }
        
        // Total size counts the whole buffer, including sections that have no statistic of their
        // own.
        _saveStats.TotalBytes = bw.Position;
        return bw.Bytes;
    }

    
    /// <summary>
    /// Provides an easy to use source of information about the outcome of deserializing a world.
    /// </summary>
    public class DeserializationInfo
    {
        /// <summary>
        /// Number of errors encoutered during deserialization.
        /// </summary>
        public int nErrors;
    }
    
    public const int BinaryFormatVersion = 21;
    /// <summary>
    /// Returns a fresh empty world instead of throwing when the version is newer than
    /// BinaryFormatVersion or any read fails; errors are logged, and counted in optOutInfo when it
    /// is given.
    /// </summary>
    /// <summary>
    /// Worlds saved on the old grid (8 voxels per chunk) are moved onto the current one with their
    /// sea level brought to 0: the shift of world positions and of global voxels that takes.
    /// Returns false when the settings are already on the current grid.
    /// </summary>
    public static bool GetObsoleteGridShifts(YlandSettings settings, out Vector3 worldPositionShift, out VectorI3 voxelShift) {
        worldPositionShift = Vector3.zero;
        voxelShift = default(VectorI3);
        if (settings.mVoxelsInChunk.y == TerrainEngine.TerrainInformation.kVoxelsPerChunk)
            return false;
        voxelShift = new VectorI3(0, -Mathf.RoundToInt(settings.mSeaWaterLevel / TerrainEngine.TerrainInformation.kVoxelSize), 0);
        worldPositionShift = new Vector3(0, voxelShift.y * TerrainEngine.TerrainInformation.kVoxelSize, 0);
        return true;
    }

    public static WorldData FromBytes(ArraySegment<byte> byteSegment, YlandSettings settings, int mYObjectVersion, SerializedTypeInfo[] moduleMap, ObjectSerializationFlags flags, DeserializationInfo optOutInfo = null) {
        var world = new WorldData(settings);
        var array = byteSegment.Array;
        var offset = byteSegment.Offset;
        var count = byteSegment.Count;

        world._saveStats = new WorldSaveStats();

        // Replication stays off while loading so registering loaded objects fires no create or
        // destroy updates; it is turned back on just before returning.
        world._ToggleReplication(false);
        ObjectReadContext context = null;
        try
        {
            var bu = new BinaryDeserializer(array, offset);

            world.WorldDataVersion = bu.ReadInt();

            if(world.WorldDataVersion <= WorldData.BinaryFormatVersion)
            {
                context = new ObjectReadContext(flags, world, world.WorldDataVersion, mYObjectVersion, moduleMap);
                context.SpoolMessages = true;
                context.BeginMassRead();
                world.FromBytesV0(bu, world.WorldDataVersion, context);
                context.EndMassRead();
    
                int endByte = offset;
                // A count of 0 means the data runs to the end of the array; any other count must
                // be consumed exactly, or a mismatch is logged.
                endByte += count > 0 ? count : array.Length - offset;
                if (bu.Position != endByte)
                    Debug.LogErrorFormat("World data deserialization missmatch {0} x {1}", bu.Position, endByte);
            }
            else
            {
                throw new Exception("world data version {0} is unsupported".Fmt(world.WorldDataVersion));
            }
            
        }
        catch (Exception e)
        {
            Debug.LogErrorFormat("resetting world data due to\n {0}", e);
            // The failed load counts as an error, so the caller can tell it from a loaded world.
            if (optOutInfo != null)
                optOutInfo.nErrors = 1;
            // The replacement world is built with its counters at 0, so the +1 below raises them
            // to 1.
            world = new WorldData(settings);
        }
        finally
        {
            if(context != null)
            {
                if(optOutInfo != null)
                    optOutInfo.nErrors += context.SpooledErrorMessages.Count;
                // Spooled messages are logged in one batch, after the error count has been copied,
                // also when reading failed.
                context.BulkLogSpooledMessages(true);
            }
        }

        // Clear initialization prompts from replication.
        world._newEntities.Clear();
        world._newUnits.Clear();
        
        world._ToggleReplication(true);
        return world;
    }

    private void EvictBlock(VectorI3 blockPosition) {
        _blocks.Remove(TerrainEngine.BlockCoordinatePacker.Pack(blockPosition));
        var units = new Dictionary<Yuid, Unit>(_units.Count);
        foreach (var kv in _units) {
            var blockPos = TerrainInfo.GetBlockFromWorldPosition(kv.Value.Position);
            if (blockPos != blockPosition)
                units[kv.Key] = kv.Value;
        }
        _units = units;
    }


    /// <summary>
    /// Reads every save version up to BinaryFormatVersion; each optional field is gated on the
    /// version that introduced it, so the read order must mirror ToBytes exactly and a new field
    /// needs its own version check here.
    /// </summary>
    private void FromBytesV0(BinaryDeserializer bu, int saveVersion, ObjectReadContext context) {
        int rollback = bu.Position;

        WorldArea = bu.ReadFloat();
        _lastYuid = bu.ReadInt();
        if (saveVersion >= 17)
            _nextLockId = bu.ReadInt();
        if (saveVersion >= 18)
            RandomEncounterGeneratedCount = bu.ReadInt();
        GameTimeSeconds = bu.ReadFloat();
        _saveStats.MiscBytes += bu.Position - rollback;

        _blocks = new LongMap<WorldBlockData>();

        if (saveVersion >= 16) {
            // 16 is the first version with a players list.
            var npCount = bu.ReadInt();
            _players = new Dictionary<Yuid, Player>(npCount);
            for (var i = 0; i < npCount; ++i) {
                var player = (Player) Entity.Deserialize(bu, context);
                if (player != null) player.AddToWorld(this, null);
            }
        }

        rollback = bu.Position;
        var nuCount = bu.ReadInt();
        _units = new Dictionary<Yuid, Unit>(nuCount);
        // Unit layout is chosen by the object format version of the context, not by the world save
        // version, so the two numbers move independently.
        if(context.FormatVersion < 26)
        {
            for (var i = 0; i < nuCount; ++i) {
                var unit = Entity.DeserializeLegacy(bu, context) as Unit;
                if (unit != null) unit.AddToWorld(this, null);
            }
        }
        else
        {
            for (var i = 0; i < nuCount; ++i) {
                var unit = Entity.Deserialize(bu, context) as Unit;
                if (unit != null) unit.AddToWorld(this, null);
            }        
        }
        _saveStats.UnitBytes += bu.Position - rollback;

        rollback = bu.Position;
        // Versions 11 and older carried discarded unit and projectile state; it is read and thrown
        // away only to keep the stream position aligned.
        if (saveVersion <= 11) {
            int nUnitsDiscarded = bu.ReadInt();
            for (int i = 0; i < nUnitsDiscarded; ++i) {
                bu.ReadUInt(); // uid
                bu.ReadVector3(); // velocity
                if (saveVersion >= 9) bu.ReadVector3(); // localVelocity
                bu.ReadByte(); // flags
            }

            // This checks WorldDataVersion, which FromBytes sets to the same value as saveVersion
            // before this method runs.
            if (WorldDataVersion >= 6) {
                int nProjectilesLost = bu.ReadInt();
                for (int i = 0; i < nProjectilesLost; ++i) {
                    bu.ReadUInt(); // uid
                    bu.ReadVector3(); // velocity
                    if (saveVersion >= 9) bu.ReadVector3(); // localVelocity
                    bu.ReadByte(); // flags
                }
            }
        }
        _saveStats.MiscBytes += bu.Position - rollback;

        // Versions 4 to 18 stored a count of inactive vehicles that is read and ignored.
        if (saveVersion >= 4 && saveVersion < 19)
        {
            // Skip the former count of inactive vehicles.
            bu.ReadInt();
        }

        var nBlocks = bu.ReadInt();

        int blockSize = 0;
        // From version 5 on, each block is prefixed with its byte length, so a block that fails or
        // reads the wrong size can be evicted and skipped without losing the rest of the world.
        for (int i = 0; i < nBlocks; ++i) {
            var coords = bu.ReadVectorI3();

            // create the block early so that we can use it in thrown exceptions
            var block = GetBlockData(coords, true);

            if (WorldDataVersion >= 5) {
                blockSize = bu.ReadInt();
                rollback = bu.Position;
            }

            try
            {
                // _newEntities is cleared per block; FromBytes clears it again at the end, so
                // entities registered while loading are never reported as new.
                _newEntities.Clear();
                block.Deserialize(bu, WorldDataVersion, context);

                if (WorldDataVersion >= 5) {
                    if (bu.Position != rollback + blockSize) {
                        Debug.LogErrorFormat("resetting block {0} due to deserialization size missmatch", coords);
                        EvictBlock(coords);
                        bu.Position = rollback + blockSize;
                    }
                }

            } catch (Exception e) {
                Debug.LogErrorFormat("resetting block {0} due to: \n{1}", coords, e);
                EvictBlock(coords);
                // Versions below 5 store no block length, so the failed block cannot be skipped
                // and the whole load fails.
                if (WorldDataVersion < 5)
                    throw;
                bu.Position = rollback + blockSize;
            }

            var blockStats = block.SaveStats;
            _saveStats.TerrainBytes      += blockStats.TerrainBytes;
            _saveStats.BlockEntityBytes  += blockStats.EntityBytes;
        }
        
        _blueprints = new Dictionary<Yuid, StructureBlueprint>();
        if (WorldDataVersion >= 10) {
            // save version 10 was the first version to include detached blueprints.
            var nbpCount = bu.ReadInt();

            for (var i = 0; i < nbpCount; ++i) {
                var blueprint = StructureBlueprint.Deserialize(bu, context);
                // Blueprints are put straight into the dictionary, without
                // _registerRuntimeBlueprint, so no replication events fire while loading.
                blueprint.m_World = this;
                _blueprints[blueprint.Uid] = blueprint;
            }
        }
        
        if(WorldDataVersion >= 11)
        {
            _energySimulation.DeserializeFromBinary(bu, context);
        }
        if(WorldDataVersion >= 19)
        {
            _explosiveSimulation.DeserializeFromBinary(bu, context);
        }
        
        if(WorldDataVersion >= 12)
        {
            _scenarioData.DeserializeFromBinary(bu, WorldDataVersion, context);
        }

        if (WorldDataVersion >= 2) {
            //Added support for dynamically lowering the chance of animals attack while playing
            _aiDirectorData.TimeOfLastAnimalAttack = bu.ReadFloat();
        }

        if (WorldDataVersion >= 3) {
            _aiDirectorData.CurrentChanceOfAnimalAttack = bu.ReadFloat();
        }

        if (WorldDataVersion >= 7) {
            GameTimeScale = bu.ReadFloat();
        }
        else {
            GameTimeScale = 30.0f;
        }
        if (WorldDataVersion >= 13) {
            // Timers are read here only to move the stream past them; both queues are emptied
            // right after, so saved timers are dropped on these object format versions.
            if(context.FormatVersion < 37)
            {
                ReadTimers(bu, context);
                _gameTimeTimers.Clear();
                _realTimeTimers.Clear();
            }
        }

        // The map version table exists only in the current format; older saves keep the empty
        // dictionary made in Initialize.
        if (WorldDataVersion >= BinaryFormatVersion)
        {
            var kvCount = bu.ReadInt();
            _mapVersions = new Dictionary<VectorI2, MapBlockDataVersion>(kvCount);
            for (var i = 0; i < kvCount; ++i)
            {
                var key = new VectorI2();
                key.x = bu.ReadInt();
                key.y = bu.ReadInt();
                var val = new MapBlockDataVersion() { Version = bu.ReadInt() };
                _mapVersions[key] = val;
            }
        }
        // Rebasing keeps the time of day only: 90000 game seconds become 3600, which is one
        // o'clock.
        if(context.RebaseTime)
        {
            // Keep only the time of day
            float t = GameTimeSeconds % 86400f;
            GameTimeSeconds = t;
            RealTimeSeconds = 0.0f;
        }
    }
    
    
    
    private void ReadTimers(
        persistence.BinaryDeserializer bu, ObjectReadContext context
    )
    {        
        var lostOps = new List<string>();
        
        RealTimeSeconds = bu.ReadFloat();

        _realTimeTimers = WorldTimer.ReadTimerQueue(bu, context, lostOps);
        _gameTimeTimers = WorldTimer.ReadTimerQueue(bu, context, lostOps);

    }
    #endregion

    #region Converting maps from other Ylands sdk versions
    /// <summary>
    /// Moves saved terrain to a new chunk and voxel grid by rewriting every old voxel as a delta in
    /// new blocks, then shifts entities and game logic by realShift.
    /// </summary>
    public class SaveDataConvertHelper
    {
        private BinaryDeserializer _deseriazer = new BinaryDeserializer();

        private VectorI3 _oldChunksPerBlock;
        private VectorI3 _oldVoxelsPerChunk; 

        private VectorI3 _chunksPerBlock;
        private VectorI3 _voxelsPerChunk;
        private VectorI3 _voxelGridShift;

        private VectorI3 _voxelsPerBlock;

        private Vector3 _realWorldShift;

        private WorldData _data;

        private TerrainEngine.ByteData[] _oldUnpackedChunkData;

        private LongMap<WorldBlockData> _newBlocks;
        private LongMap<WorldBlockData> _oldBlocks;

        public static void Convert(WorldData data, VectorI3 vpc, VectorI3 cpb, VectorI3 voxelGridShift, Vector3 realShift)
        {
            var conv = new SaveDataConvertHelper(); 

            conv._data = data;
            conv._oldChunksPerBlock = data.Settings.mChunksInBlock;
            conv._oldVoxelsPerChunk = data.Settings.mVoxelsInChunk;

            conv._voxelGridShift = voxelGridShift;
            conv._voxelsPerChunk = vpc;
            conv._chunksPerBlock = cpb;
            conv._realWorldShift = realShift;

            conv._voxelsPerBlock = conv._voxelsPerChunk * conv._chunksPerBlock;

            // One scratch buffer of old chunk size, reused for every decompressed chunk.
            conv._oldUnpackedChunkData = new TerrainEngine.ByteData[conv._oldVoxelsPerChunk.size];

            conv._newBlocks = new LongMap<WorldBlockData>();
            conv._oldBlocks = data._blocks;

            // set the replacements, we don't need to clear them since all data from the old blocks will be copied
            data._blocks = conv._newBlocks;

            // Settings are switched to the new grid before conversion, while the old sizes stay in
            // the helper fields.
            data.Settings.mChunksInBlock = cpb;
            data.Settings.mVoxelsInChunk = vpc;

            // let's iterate through all the old blocks and write the updated ones, creating new blocks if necessary
            foreach (var kv in conv._oldBlocks)
            {
                conv.ConvertTerrainData(kv.Value);
            }

            // Only entities without Storage are moved; stored entities move with their holder.
            // ConvertUnitsAndPlayers exists but is never called here.
            conv.ConvertBlockEntities();

            data._scenarioData.DeepMoveGameLogics(realShift);

            //set blocks as processed, not to spawn anything later 
            foreach (var kv in data._blocks)
            {
                kv.Value.bGeneratedSpawnsProcessed = true;
            }
        }

        public SaveDataConvertHelper() { }

        //create a new block
        private WorldBlockData GetNewBlock(VectorI3 coordinates)
        {
            WorldBlockData block;
            var name = TerrainEngine.BlockCoordinatePacker.Pack(coordinates);

            _newBlocks.TryGetValue(name, out block);
            if (block == null)
                _newBlocks[name] = block = new WorldBlockData(_data, coordinates);
            return block;
        }
        private void ConvertUnitsAndPlayers()
        {
            //PLAYERS
            foreach (var kv in _data._players)
            {
                kv.Value._SetGlobalPosition(kv.Value.Position + _realWorldShift, true);
            }

            //UNITS
            foreach (var kv in _data._units)
            {
                kv.Value._SetGlobalPosition(kv.Value.Position + _realWorldShift, true);

                if (kv.Value is Animal)
                    ((Animal)kv.Value).SpawnPosition += _realWorldShift;            
            }        
        }
        private void ConvertBlockEntities()
        {
            foreach (var entity in _data._entities.Values)
            {
                if (entity.Storage == null)
                    entity._SetGlobalPosition(entity.Position + _realWorldShift, true);
            }

        }
        private void ConvertTerrainData(WorldBlockData src)
        {
            var bodyCornerW = src.Position * _oldChunksPerBlock * _oldVoxelsPerChunk;
            foreach (var kv in src._voxelData)
            {
                var chunkId = kv.Key;
                var chunkCornerW = bodyCornerW + _oldVoxelsPerChunk * IdToCoord(chunkId, _oldChunksPerBlock);

                var source = kv.Value;

                // A compressed chunk is expanded with its delta applied, and every voxel is
                // copied. A chunk with only a delta copies just the changed voxels.
                if (source.HasCompressedData)
                {
                    source.ApplyCompressedData(_deseriazer, _oldUnpackedChunkData, _oldVoxelsPerChunk.x, _oldVoxelsPerChunk.y, _oldVoxelsPerChunk.z);

                    if (source.HasDelta)
                        source.ApplyDelta(_oldUnpackedChunkData);

                    VectorI3 voxelCoordsInChunkW = new VectorI3();
                    for (voxelCoordsInChunkW.x = 0; voxelCoordsInChunkW.x < _oldVoxelsPerChunk.x; ++voxelCoordsInChunkW.x)
                    {
                        for (voxelCoordsInChunkW.y = 0; voxelCoordsInChunkW.y < _oldVoxelsPerChunk.y; ++voxelCoordsInChunkW.y)
                        {
                            voxelCoordsInChunkW.z = 0;
                            int voxelId = CoordToId(voxelCoordsInChunkW.x, voxelCoordsInChunkW.y, voxelCoordsInChunkW.z, _oldVoxelsPerChunk);
                            // IDs are laid out with z fastest, so the id advances together with z.
                            for (; voxelCoordsInChunkW.z < _oldVoxelsPerChunk.z; ++voxelCoordsInChunkW.z, ++voxelId)
                            {
                                SetNewTerrainVoxel(chunkCornerW + voxelCoordsInChunkW, _oldUnpackedChunkData[voxelId]);
                            }
                        }
                    }
                }
                else if (source.HasDelta)
                {
                    foreach (var kt in source.Delta)
                    {
                        int voxelId = kt.Key;
                        var voxelCoordsInChunkW = IdToCoord(voxelId, _oldVoxelsPerChunk);
                        var value = kt.Value;
                        SetNewTerrainVoxel(chunkCornerW + voxelCoordsInChunkW, value);
                    }
                }

            }
        }

        private void SetNewTerrainVoxel(VectorI3 globalVoxel, TerrainEngine.ByteData value)
        {
            globalVoxel += _voxelGridShift;
            
            // Integer division rounds toward zero, so negative coordinates that are not exact
            // multiples are moved down one block. With 32 voxels per block, voxel -1 goes to block
            // -1, not 0.
            VectorI3 bodyGlobalPos = globalVoxel / _voxelsPerBlock;
            bodyGlobalPos.x -= (globalVoxel.x < 0 && (globalVoxel.x % _voxelsPerBlock.x) != 0) ? 1 : 0;
            bodyGlobalPos.y -= (globalVoxel.y < 0 && (globalVoxel.y % _voxelsPerBlock.y) != 0) ? 1 : 0;
            bodyGlobalPos.z -= (globalVoxel.z < 0 && (globalVoxel.z % _voxelsPerBlock.z) != 0) ? 1 : 0;
            
            var offsetW = bodyGlobalPos * _voxelsPerBlock;
            var maxOffsetW = offsetW + _voxelsPerBlock;

            var bodyPosW = globalVoxel - offsetW;

            if (globalVoxel.x < offsetW.x || globalVoxel.y < offsetW.y | globalVoxel.z < offsetW.z )
                Debug.LogError("voxel out of bounds");
            if (globalVoxel.x >= maxOffsetW.x || globalVoxel.y >= maxOffsetW.y || globalVoxel.z >= maxOffsetW.z)
                Debug.LogError("voxel out of bounds");            

            var chunkPosW = bodyPosW / _voxelsPerChunk;
            int chunkId = CoordToId(chunkPosW.x, chunkPosW.y, chunkPosW.z, _chunksPerBlock);

            var voxelWInC = bodyPosW - chunkPosW * _voxelsPerChunk;

            // This bound assumes 16 voxels per chunk on each axis.
            if (voxelWInC.x >= 16 || voxelWInC.y >= 16 || voxelWInC.z >= 16)
                Debug.LogError("voxel out of bounds");

            int voxelId = CoordToId(voxelWInC.x, voxelWInC.y, voxelWInC.z, _voxelsPerChunk);

            if (voxelId >= _voxelsPerChunk.size)
                Debug.LogError("voxelId out of bounds");

            if (chunkId >= _chunksPerBlock.size)
                Debug.LogError("chunkId out of bounds");

            var block = GetNewBlock(bodyGlobalPos);
            var cidx = block._voxelData.FindOrCreateDefault(chunkId);

            var delta = block._voxelData.Entries[cidx].Value.Delta;
            if (delta == null)
                block._voxelData.Entries[cidx].Value.Delta = delta = new IntMap<TerrainEngine.ByteData>(512);

            delta[voxelId] = value;
        }


        /// <summary>
        /// Layout with z fastest, then y, then x. In a 16×16×16 grid, (1,2,3) gives 3 + 32 + 256 =
        /// 291.
        /// </summary>
        public static int CoordToId(int x, int y, int z, VectorI3 size)
        {
            return z + y * size.z + size.y * size.z * x;
        }

        /// <summary>
        /// Inverse of CoordToId: 291 in 16×16×16 gives (1,2,3).
        /// </summary>
        private static VectorI3 IdToCoord(int oldId, VectorI3 oldDimensions)
        {
            VectorI3 value = default(VectorI3);
            value.x = oldId / (oldDimensions.y * oldDimensions.z);
            int yz = oldId - value.x * oldDimensions.y * oldDimensions.z;
            value.y = yz / oldDimensions.z;
            value.z = yz % oldDimensions.z;
            return value;
        }
    }
    #endregion
    
    private static ObjectWriteContext _mpWriteContext = new ObjectWriteContext(ObjectSerializationFlags.SubobjectsAsReferences | ObjectSerializationFlags.MpReplicate);
    private static ObjectWriteContext _cloneWriteContext = new ObjectWriteContext(ObjectSerializationFlags.ClearUids);
    
    /// <summary>
    /// Compound key used to look up the lock id of a lock / key pair.
    /// </summary>
    private class LockKeyPair
    {
        public LockKeyPair(Yuid lockUid, Yuid keyUid) 
        {
            this.lockUid = lockUid;
            this.keyUid = keyUid;
        }

        public override bool Equals(object obj)
        {
            LockKeyPair other = obj as LockKeyPair;
            if(other == null) return false;

            return other.keyUid == keyUid && other.lockUid == lockUid;
        }

        public override int GetHashCode()
        {
            // The key Yuid is shifted 16 bits before mixing, so swapping lock and key usually
            // changes the hash.
            return lockUid.Value.GetHashCode() ^ (keyUid.Value << 16).GetHashCode();
        }

        Yuid lockUid;
        Yuid keyUid;
    }

    private struct SynchronizedTransform
    {
        public System.Func<object, Transform> Getter;
        public object UserData;
    };
}
}
