/*
 * Models a game-world entity built from an EntityPrototype. It holds a float property array,
 * attached modules, event handlers, a place in either a world block or a container entity, and an
 * optional Unity GameObject. Initialize binds the prototype and lets its facets attach modules.
 * AddToWorld registers the entity and places it in a block, and Destroy and RemoveFromWorld undo
 * that and mark it disposed. Damage and death pass through HandleEvent: handlers first, then
 * modules, then built-in cases. Records are length-prefixed in a save layout or a compact
 * multiplayer layout, and a static constructor fills per-type, per-format-version deserializer
 * tables by reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using ylands.persistence;
using ylands.scripts;
using Debug = UnityEngine.Debug;
using Mathf = UnityEngine.Mathf;
using Object = UnityEngine.Object;
using Transform = UnityEngine.Transform;
using Vector3 = UnityEngine.Vector3;

namespace ylands
{
    public partial class Entity : IEditorObject
    {
        #region Members

        // used by the serializer/deserializer ("friend class")

        // module
        public IAnchor Anchor;
        /// <summary>
        /// Null means the entity lives in a world block instead; when set, Position and rotation
        /// are treated as local to the container (see _SetGlobalPosition and EGlobalPosition).
        /// </summary>
        public Entity _storage;
        /// <summary>
        /// World block that lists this entity; kept only while the entity is not inside a storage,
        /// and updated by _UpdateBlockStorage as the position crosses block boundaries.
        /// </summary>
        private WorldBlockData _storageBlock;
        /// <summary>
        /// Next free index in _properties for module properties; Initialize starts it after the
        /// entity's own properties and each module's OnAttach advances it by reference.
        /// </summary>
        public int _nextModulePropertyOffset;
        /// <summary>
        /// Property values, indexed first by EntityProperties (HP, HP_MAX and the rest) and then by
        /// module-owned slots; sized by the prototype's total property count.
        /// </summary>
        public float[] _properties;
        /// <summary>
        /// Bit mask of changed properties, bit n for property key n; SetProperty sets bits, and
        /// ClearDirtyFlags, AddEntityToWorld and RemoveFromWorld reset it to zero.
        /// </summary>
        public ulong _dirtyProperties;
        /// <summary>
        /// Number of used entries in _modules; the array may be longer, so every loop over modules
        /// stops at this count.
        /// </summary>
        protected int _moduleCount;
        public byte Version;
        protected string m_Name;
        /// <summary>
        /// Packed color data; serialized as its two halves _low and _high and exposed through
        /// CustomColor.
        /// </summary>
        public PrefabAdornments Adornments;
        /// <summary>
        /// Raw rotation and position; deserialization and some editor paths write these directly,
        /// bypassing the property setters that update blocks and fire world events.
        /// </summary>
        private Vector3 _eulerAngles;
        private Vector3 _position;

        /// <summary>
        /// Module slots with spare capacity beyond _moduleCount; a shared empty array until the
        /// first module is attached.
        /// </summary>
        protected ModuleEntry[] _modules = EmptyArray<ModuleEntry>.Instance;

        /// <summary>
        /// Creates and disposes the GameObject in UAssignGO and URemoveGO; defaults to the pooling
        /// factory and can be replaced per entity.
        /// </summary>
        public GameObjectFactory GOFactory = PoolingEntityGameObjectFactory.Instance;
        /// <summary>
        /// Current binary format version; deserializer tables hold one slot per version from 0 to
        /// this value, so they are BinaryFormatVersion + 1 long.
        /// </summary>
        public const int BinaryFormatVersion = 45;
        /// <summary>
        /// Records older than this format version go through DeserializeLegacy; Deserialize throws
        /// for them.
        /// </summary>
        public const int LegacyVersionThreshold = 26;
        private UnityEngine.GameObject _go;
        protected CEntityScript _script;
        /// <summary>
        /// Event handlers with spare capacity; _eventHandlerCount marks the used part, and
        /// HandleEvent consults them before modules.
        /// </summary>
        protected EntityEventHandler[] _eventHandlers = EmptyArray<EntityEventHandler>.Instance;
        protected int _eventHandlerCount;

        /// <summary>
        /// Maps a prototype's LegacyDeserializerName to the reader used for records older than
        /// LegacyVersionThreshold; DeserializeFromBinaryLegacy throws when a named reader is absent
        /// here.
        /// </summary>
        private static Dictionary<string, VersionedBinaryDeserializer> _legacyDeserializers = new Dictionary<string, VersionedBinaryDeserializer>
        {
            { "ylands.YHeatSource", DeserializeHeatSourceLegacy },
            { "ylands.YReplicator", YReplicator.DeserializeReplicatorLegacy },
            { "ylands.YUltraTerraformer", YUltraTerraformer.DeserializeUltraTerraformerLegacy },
            { "ylands.YMap", YMap.DeserializeMapLegacy }
        };

        /// <summary>
        /// Runs once, before Entity is first used, filling the per-type deserializer tables that
        /// Deserialize and DeserializeFromBinaryLegacy index by format version.
        /// </summary>
        static Entity()
        {
            InitializeEntityDeserializers();
        }

        #endregion


        #region Prototype

        /// <summary>
        /// Set by Initialize; Name, ToString, serialization and interactions all read it, so an
        /// entity cannot be used before Initialize.
        /// </summary>
        public EntityPrototype Prototype { get; protected set; }

        /// <summary>
        /// Empty until AddEntityToWorld allocates one, unless Create, deserialization or editor
        /// code assigns it first.
        /// </summary>
        public Yuid Uid { get; protected set; }

        /// <summary>
        /// Reset to 1 by Initialize; the multiplayer layout writes it only when it differs from 1.
        /// </summary>
        public float UniformScale { get; protected set; }


        /// <summary>
        /// Set by AddEntityToWorld (or _RestoreWorldAndStorage) and cleared by RemoveFromWorld;
        /// many setters skip world notifications while it is null.
        /// </summary>
        public WorldData World { get; protected set;} 

        /// <summary>
        /// Bit set read and changed through TestFlag and SetFlag; serialized as an int at the end
        /// of each record.
        /// </summary>
        public EntityFlags Flags
        {
            get;
            private set;
        }

        //
        // GAMEOBJECT
        //

        public PrefabReference Prefab { get; set; }

        /// <summary>
        /// current attached gameobject ~
        /// </summary>
        public UnityEngine.GameObject GO
        {
            get { return _go; }
            protected set { _go = value; }
        }

        /// <summary>
        /// Cached transform of GO, set in UAssignGO and cleared in URemoveGO; null while no
        /// GameObject is attached, so positional setters check it before use.
        /// </summary>
        public Transform Transform { get; protected set; }
        public CEntityScript Script
        {
            get { return _script; }
            protected set { _script = value; }
        }

        internal virtual void ClearUid()
        {
            Uid = Yuid.Empty;
        }

        /// <summary>
        /// Removes the first registered entry equal to handler; removing a handler that is not
        /// registered only logs an error.
        /// </summary>
        public void RemoveEventHandler(EntityEventHandler handler)
        {
            for (int i = 0; i < _eventHandlerCount; i++)
                if (_eventHandlers[i].Equals(handler))
                {
                    ArrayUtility.RemoveViaEndSwap(_eventHandlers, i, ref _eventHandlerCount);
                    return;
                }
            Debug.LogErrorFormat("Trying to remove absent event handler callback={0} userdata={1} from {2}", handler.Handler, handler.UserData, this);
        }

        public void AddEventHandler(EntityEventHandler handler)
        {
            ArrayUtility.Add(ref _eventHandlers, handler, ref _eventHandlerCount);
        }

        public virtual string Name
        {
            // Uses the custom name unless it is null or empty, in which case the prototype's name
            // is returned.
            get { return string.IsNullOrEmpty(m_Name) ? Prototype.Name : m_Name; }
        }

        /// <summary>
        /// Setting a color has an effect only when the prototype has color variants; otherwise the
        /// value is dropped and Adornments keeps its old contents.
        /// </summary>
        public ETextureColors CustomColor
        {
            get
            {
                return Adornments.Color;
            }
            set
            {
                if (Prototype.HasColorVariants)
                {
                    Adornments = new PrefabAdornments(value);
                }
            }
        }
        
        /// <summary>
        /// Walks Anchor.Entity links upward and returns the first entity with no anchor; an
        /// unanchored entity returns itself.
        /// </summary>
        public Entity GetRootEntity()
        {
            for (var current = this;; current = current.Anchor.Entity)
                if (current.Anchor == null)
                    return current;
        }

        //
        // STORAGE
        //

        public Entity Storage
        {
            get { return _storage; }
            protected set { _storage = value; }
        }

        public virtual bool AllowPickingStoredItems()
        {
            return false;
        }

        public WorldBlockData StorageBlock
        {
            get { return _storageBlock; }
            protected set { _storageBlock = value; }
        }

        /// <summary>
        /// Moves the entity into a container or, with null, back into the world. Passing the
        /// current storage does nothing. Entering a storage removes the entity from its world
        /// block; leaving to null while in a world registers it in the block at its current
        /// Position. removeFromCurrentStorage false skips the old container's RemoveStoredObject
        /// call.
        /// </summary>
        public void SetStorage(Entity storage, bool removeFromCurrentStorage)
        {
            if (storage == Storage)
                return;

            // A failed removal is only logged; the new storage is still assigned.
            if (Storage != null && removeFromCurrentStorage)
            {
                bool removed = Storage.RemoveStoredObject(this);
                if (!removed)
                {
                    Debug.LogErrorFormat("Invalid remove from owner {0} for {1}", Storage, this);
                }
            }

            Storage = storage;

            if (storage != null)
            {
                if (StorageBlock != null)
                {
                    StorageBlock.RemoveEntity(this);
                    StorageBlock = null;
                }
            }
            else if (World != null)
            {
                // The block is found from the current Position in the same way as in
                // _UpdateBlockStorage.
                var storageGrid = TerrainEngine.TerrainInformation.GetBlockFromWorldPositionStatic(this.Position);
                StorageBlock = World.GetBlockData(storageGrid, true);
                StorageBlock.AddEntity(this);
            }
        }

        public void ClearDirtyFlags()
        {
            _dirtyProperties = 0;
        }

        /// <summary>
        /// Public entry to SetProperty for code outside the class hierarchy.
        /// </summary>
        public void _SetProperty(int key, float value)
        {
            SetProperty(key, value);
        }

        /// <summary>
        /// Writes a property and marks it changed only when the value actually differs. The first
        /// change since the mask was cleared also adds the entity to the world's dirty list, so it
        /// is queued once per batch rather than once per property. Example: keys 0 and 3 changed
        /// gives mask 0b1001 (9), and the entity is added on the first of the two.
        /// </summary>
        protected void SetProperty(int key, float value)
        {
            var oldValue = _properties[key];

            if (oldValue != value)
            {
                _properties[key] = value;

                // Checking the mask before setting the bit makes registration happen once; outside
                // a world nothing is registered, but the bit is still set.
                if (_dirtyProperties == 0 && World != null)
                {
                    World._dirtyEntities.Add(this);
                }

                _dirtyProperties |= (1UL << key);
            }
        }

        public delegate void ClientPropertyChangeHandler(Entity obj, int property, float newValue);

        public virtual ClientPropertyChangeHandler[] ClientPropertyChangeHandlers
        {
            get
            {
                return null;
            }
        }

        public static void FlushPropertyChanges(Entity entity)
        {
        }

        public WorldUpdate CreatePropertyUpdate()
        {
            return WuEntityPropertyChange.Create(this);
        }

        /// <summary>
        /// No bounds check; key must be below _properties.Length as set up by Initialize.
        /// </summary>
        public float _GetProperty(int key)
        {
            return _properties[key];
        }

        #endregion

        #region Modules

        /// <summary>
        /// The returned array references the internal storage of modules,
        /// do NOT modify.
        /// </summary>
        public ModuleEntry[] ModuleEntries
        {
            // Length can exceed the module count; only indices below _moduleCount hold modules.
            get { return _modules; }
        }

        /// <summary>
        /// Returns the first attached module whose type is moduleType or derives from or implements
        /// it, so a base type or interface finds a subclass; null when none match.
        /// </summary>
        public EntityModule GetModule(Type moduleType)
        {
            for (int i = 0; i < _moduleCount; i++)
            {
                if (moduleType.IsAssignableFrom(_modules[i].ModuleType))
                    return _modules[i].Module;
            }

            return null;
        }

        /// <summary>
        /// A null result casts to null; a non-null result always has type T because of the
        /// assignability test.
        /// </summary>
        public T GetModule<T>() where T : EntityModule
        {
            return (T)GetModule(typeof(T));
        }

        /// <summary>
        /// T may be an interface; 'as' gives null when nothing matches.
        /// </summary>
        public T GetModuleWithInterface<T>() where T : class
        {
            return GetModule(typeof(T)) as T;
        }

        /// <summary>
        /// Removes by reference; a module that is not attached is ignored silently.
        /// </summary>
        public void RemoveModule(EntityModule module)
        {
            for (int i = 0; i < _moduleCount; i++)
                if (_modules[i].Module == module)
                {
                    ArrayUtility.RemoveViaEndSwap(_modules, i, ref _moduleCount);
                    return;
                }
        }

        /// <summary>
        /// Attaches without checking for a duplicate type. After adding, a full array is regrown to
        /// twice the count (at least 2), so a free slot always remains: with 3 modules in a
        /// length-3 array, the array grows to 6. OnAttach runs last, once the module is in the
        /// list.
        /// </summary>
        public void AddModuleUnchecked(EntityModule module)
        {
            var entry = new ModuleEntry
            {
                Module = module,
                ModuleType = module.GetType()
            };

            ArrayUtility.Add(ref _modules, entry, ref _moduleCount);

            if (_moduleCount == _modules.Length)
            {
                // need bigger array
                var newArray = new ModuleEntry[Mathf.Max(_moduleCount * 2, 2)];
                for (int i = 0; i < _moduleCount; i++)
                    newArray[i] = _modules[i];

                _modules = newArray;
            }
            
            // OnAttach gets the offset by reference so each module can claim its property slots
            // and advance it for the next one; attach order therefore decides each module's slot
            // positions.
            module.OnAttach(this, ref _nextModulePropertyOffset);
        }

        /// <summary>
        /// Rejects only an exact runtime-type duplicate, by throwing; a subclass of an attached
        /// module's type is still accepted.
        /// </summary>
        public void AddModule(EntityModule module)
        {
            var type = module.GetType();
            for (int i = 0; i < _moduleCount; i++)
                if (_modules[i].ModuleType == type)
                    throw new Exception("trying to add second module of type " + type);

            AddModuleUnchecked(module);
        }

        /// <summary>
        /// Because GetModule also matches subclasses, an attached subclass of T is returned instead
        /// of a new T being created.
        /// </summary>
        public T GetOrAddModule<T>() where T : EntityModule, new()
        {
            var ret = GetModule<T>();
            if (ret == null)
                AddModuleUnchecked(ret = new T());
            return ret;
        }

        /// <summary>
        /// Passes the same changed-properties set to every module in attach order.
        /// </summary>
        public void InvokeModulePropertyChangeHandlers(WuEntityPropertyChange wepc)
        {
            for (int i = 0; i < _moduleCount; i++)
            {
                _modules[i].Module.ClientOnPropertiesChanged(wepc.Properties);
            }
        }

        #endregion
        /// <summary>
        /// ModuleType is taken from the module's GetType at attach time, and it is what type
        /// lookups and serialization type codes use.
        /// </summary>
        public struct ModuleEntry
        {
            public Type ModuleType;

            [HandleAsSealedScript]
            [UseClassNameInsteadOfFieldName]
            public EntityModule Module;
        }

        /// <summary>
        /// Used by UAssignGO and URemoveGO to create and dispose the entity's GameObject; Destroy
        /// receives the object after the entity's references to it have been cleared.
        /// </summary>
        public interface GameObjectFactory
        {
            UnityEngine.GameObject Create(Entity context);
            void Destroy(UnityEngine.GameObject go, Entity context);
        }

        #region Initialization

        /// <summary>
        /// Binds the entity to a prototype and resets per-instance state; it must run before
        /// properties, modules or serialization are used. Calling it while in a world only logs,
        /// unless beingAlreadyInWorldIsOk is set as in the editor restore path. Properties are
        /// reallocated only when the length changes, so a reused array keeps earlier values except
        /// HP and HP_MAX, which are written here.
        /// </summary>
        protected virtual void Initialize(EntityPrototype prototype, bool beingAlreadyInWorldIsOk = false)
        {
            if (World != null && !beingAlreadyInWorldIsOk)
            {
                Debug.LogError("Reinitializing non-empty entity" + this);
            }

            Prototype = prototype;

            // reset properties
            int pc = prototype.GetTotalPropertyCount();
            if (_properties == null || _properties.Length != pc)
            {
                if (pc <= 0)
                    _properties = EmptyArray<float>.Instance;
                else
                    _properties = new float[pc];
            }
            // Module properties start after the entity's own properties; facets that attach
            // modules advance this offset.
            _nextModulePropertyOffset = prototype.GetEnitityPropertyCount();
            _modules = EmptyArray<ModuleEntry>.Instance;
            _moduleCount = 0;
            // Facets run after the module list is emptied, so every module they add starts fresh.
            for (int i = 0; i < prototype.Facets.Length; ++i)
            {
                prototype.Facets[i].SetupInstance(this);
            }

            // Uid and Storage are cleared, but World, position, flags and name are left as they
            // were.
            Uid = Yuid.Empty;

            Storage = null;

            // Both HP and HP_MAX start at the prototype's MaxHP, so a fresh entity is at full
            // health.
            _properties[(int)EntityProperties.HP_MAX] =
                _properties[(int)EntityProperties.HP] = prototype.MaxHP;

            UniformScale = 1.0f;
            // A prototype with 0 max HP makes the entity not attackable; Initialize sets this flag
            // but does not clear it for other prototypes.
            if (prototype.MaxHP == 0)
                SetFlag(EntityFlags.NotAttackable, true);
        }

        #endregion

        #region Misc
        /// <summary>
        /// Used in log messages throughout the class; requires Prototype to be set.
        /// </summary>
        public override string ToString()
        {
            return string.Format("(type={0}, protoName={1}, protoId={2}, uid={3})", 
                GetType().Name, Prototype.Name, Prototype.ID, Uid);
        }

        // ReSharper disable once MemberCanBeMadeStatic.Global : Virtual
        public virtual string[] GetPropertyNames()
        {
            return EnumInfo<EntityProperties>.NamesNoUnderscoreStart;
        }

        #endregion

        #region Naming

        /// <summary>
        /// Returns the prototype's translated name whether or not the prototype has a parent link.
        /// </summary>
        public string NameOrigin
        {
            get
            {
                if (Prototype.ParentLink != null)
                    return Prototype.NameTr;
                return Prototype.NameTr;
            }
        }

        /// <summary>
        /// The custom name wins only when it is set and differs from the prototype's untranslated
        /// name; otherwise the translated prototype name is used, so a custom name equal to the
        /// default still shows translated.
        /// </summary>
        public string NameTr
        {
            get
            {
                if (m_Name != null && m_Name != Prototype.Name)
                    return m_Name;

                if (Prototype.ParentLink != null)
                    return Prototype.NameTr;
                return Prototype.NameTr;
            }
        }

        /// <summary>
        /// Sets the name locally and, on the master while in a world, broadcasts it to clients;
        /// _SetNameLocal skips the broadcast.
        /// </summary>
        public void SetName(string name)
        {
            m_Name = name;
            if (World != null && g.IsMaster)
                WuEntityStringUpdate.Fire(this, WuEntityStringUpdate.Target.Name, name);
        }

        // ReSharper disable once InconsistentNaming
        /// <summary>
        /// Only meant for client-code in responses to other events.
        /// </summary>
        public void _SetNameLocal(string name)
        {
            m_Name = name;
        }

        /// <summary>
        /// Used for network serialization
        /// </summary>
        protected class WuEntityStringUpdate : EntityScopedWorldUpdateBase
        {
            /// <summary>
            /// Selects which string field the update sets; sent as one byte.
            /// </summary>
            public enum Target
            {
                Name
            }

            public Target Type { get; private set; }

            public string Value { get; private set; }

            /// <summary>
            /// Applies on the client by looking the entity up by id and writing m_Name directly, so
            /// no further broadcast happens.
            /// </summary>
            public override bool UpdateClientState(ClientGameState state)
            {
                var entity = g.World.GetEntity(_entityId);
                switch (Type)
                {
                    case Target.Name:
                        entity.m_Name = this.Value;
                        break;
                }

                return false;
            }

            /// <summary>
            /// Reads the fields in the order DoSerialize writes them: base data, the target byte,
            /// then the string.
            /// </summary>
            protected override void DoDeserialize(BinaryDeserializer d)
            {
                base.DoDeserialize(d);
                this.Type = (Target)d.ReadByte();
                this.Value = d.ReadString();
            }

            protected override void DoSerialize(BinarySerializer s)
            {
                base.DoSerialize(s);
                s.Write((byte) this.Type);
                s.Write(this.Value);
            }

            /// <summary>
            /// The update identifies the entity by its Uid, which the client resolves in
            /// UpdateClientState.
            /// </summary>
            public static void Fire(Entity entity, Target type, string value)
            {
                WorldUpdate.Dispatch(new WuEntityStringUpdate
                {
                    _entityId = entity.Uid,
                    Value = value,
                    Type = type
                });
            }
        }
        #endregion

        #region Status and activation

        public bool IsDead
        {
            get { return TestFlag(EntityFlags.Dead); }
        }

        public bool IsRagdolled
        {
            get { return TestFlag(EntityFlags.Ragdolled); }
            set { SetFlag(EntityFlags.Ragdolled, value); }
        }

        public bool IsAlive
        {
            get { return !IsDead; }
        }

        /// <summary>
        /// Requires both a clear NotAttackable flag and a living entity; subclasses may add
        /// conditions.
        /// </summary>
        public virtual bool IsValidAttackTarget
        {
            get { return this.Attackable && IsAlive; }
        }

        /// <summary>
        /// Anything that is not a Unit counts as static; FireRelocateOrReorient uses this to decide
        /// whether to broadcast moves.
        /// </summary>
        public bool IsStatic
        {
            get { return !(this is Unit); }
        }

        #endregion

        #region Selection and Interaction

        public bool Attackable
        {
            get { return !TestFlag(EntityFlags.NotAttackable); }
        }

        public void UOnInteractBegin()
        {
        }

        public void UOnInteractEnd()
        {
        }

        public void Touch()
        {
        }

        #endregion

        #region Health / Damage

        /// <summary>
        /// Kills the entity when the given HP is zero, it is alive, it is not flagged CantDie, and
        /// no handler claims the '_int.zeroHp' event; returning true means it died now.
        /// HandleDamageTaken passes the int-truncated HP, so a remaining 0.4 counts as zero.
        /// </summary>
        protected bool UCheckDeath(float hp, DamageInstance lastDamageInstance)
        {
            // The zero-HP event is raised only after the cheaper checks pass, and a handler
            // returning true prevents the death.
            if (hp == 0 && IsAlive && CanDie && !HandleEvent("_int.zeroHp", lastDamageInstance))
            {
                // Dead is set before HandleDeath, so handlers of '_int.died' already see IsDead as
                // true.
                SetFlag(EntityFlags.Dead, true);
                HandleDeath(lastDamageInstance);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Wraps the arguments in a DamageInstance and takes the event path, so handlers and
        /// modules can intercept the damage.
        /// </summary>
        public void UReceiveDamage(float damage, Entity damageSource, DamageCause damageCause, DamageType type)
        {
            UReceiveDamage(DamageInstanceUtility.Create(type, damageCause, damage, damageSource));
        }

        /// <summary>
        /// Plays local particles and a sound chosen by source and target art categories from a
        /// fixed art kit bundle.
        /// </summary>
        public void ApplyDamageEffects(ArtCategory sourceCategory, ArtCategory targetCategory, UnityEngine.Vector3 pos)
        {
            EffectUtility.ParticlesLocal(pos, g.DB.GetArtKitBundle(new AssetID(5)).Get(sourceCategory, targetCategory).ParticlesEffectPoint, null, 1f);
            EffectUtility.SoundLocal(pos, g.DB.GetArtKitBundle(new AssetID(5)).Get(sourceCategory, targetCategory).AudioEffectPoint, -1, null, 0.25f);
        }

        /// <summary>
        /// Only raises '_int.damage'; unless a handler or module claims the event first, the
        /// built-in case in HandleEvent notifies the world and calls HandleDamageTaken.
        /// </summary>
        public void UReceiveDamage(DamageInstance damage)
        {
            // HandleEvent returns true if the event was suppressed
            HandleEvent("_int.damage", damage);
        }

        /// <summary>
        /// Subtracts the damage and clamps into [0, HP_MAX]: HP 30, max 100 and damage 50 give 0,
        /// and negative damage cannot lift HP above the max.
        /// </summary>
        protected void ApplyDamageInstance(DamageInstance damage)
        {
            var hp = _GetProperty((int)EntityProperties.HP);
            var maxhp = _GetProperty((int)EntityProperties.HP_MAX);
            hp = Mathf.Clamp(hp - damage.Damage, 0, maxhp);
            SetProperty((int)EntityProperties.HP, hp);
        }

        /// <summary>
        /// Adds and clamps the same way: HP 90, max 100 and a heal of 25 give 100.
        /// </summary>
        protected virtual void ApplyHealPoints(float hpPoints)
        {
            var hp = _GetProperty((int)EntityProperties.HP);
            var maxhp = _GetProperty((int)EntityProperties.HP_MAX);
            hp = Mathf.Clamp(hp + hpPoints, 0, maxhp);
            SetProperty((int)EntityProperties.HP, hp);
        }

        /// <summary>
        /// Resistances may lower damage.Damage in place before it is applied, so listeners of
        /// EvtStaticEntityDamageTaken see the mitigated amount. Death is checked last, after HP is
        /// updated.
        /// </summary>
        protected virtual void HandleDamageTaken(DamageInstance damage)
        {
            Prototype.Resistances.Mitigate(damage.Type, ref damage.Damage);
            ApplyDamageInstance(damage);
            EvtStaticEntityDamageTaken.Fire(this, damage);
            UCheckDeath(HP, damage);
        }

        #endregion

        #region Storage (content)

        /// <summary>
        /// Gets the global position and optionally the transform of the entity relative to the owning object.
        /// May return global position if parent is not available, in which case optTransform is set to null.
        /// </summary>
        public virtual bool GetStoredEntityPosition(Entity entity, out Vector3 position, out Transform optTransform)
        {
            // Base entities have no stored-entity layout: returns false with a zero position and a
            // null transform.
            position = Vector3.zero;
            optTransform = null;
            return false;
        }

        /// <summary>
        /// Asks modules in attach order and returns the first non-null replacer.
        /// </summary>
        public virtual ReplaceStoredEntityDelegate GetStoredObjectReplacer(Entity entity)
        {
            for (int i = 0; i < _moduleCount; i++)
            {
                var deleg = _modules[i].Module.GetStoredObjectReplacer(entity);
                if (deleg != null)
                {
                    return deleg;
                }
            }

            return null;
        }

        #endregion

        protected bool CanDie
        {
            get { return !TestFlag(EntityFlags.CantDie); }
        }

        /// <summary>
        /// Raises '_int.died' first; for non-animal entities the built-in case destroys the entity,
        /// so the analytics call runs after the entity has left the world.
        /// </summary>
        protected virtual void HandleDeath(DamageInstance fatalDamageInstance)
        {
            HandleEvent("_int.died", fatalDamageInstance);
            Analytics.ReportStaticEntityDeath(this, fatalDamageInstance.Source);
        }

        /// <summary>
        /// Raises '_int.disintegrate'; unless intercepted, HandleEvent plays the disintegrate
        /// effect and destroys the entity.
        /// </summary>
        public void UDisintegrate(Entity destroyer)
        {
            HandleEvent("_int.disintegrate", destroyer);
        }

        /// <summary>
        /// Tears down in order: the GameObject first, then the world registration. The world's
        /// despawn notice is sent only for entities not inside a storage. On an entity already out
        /// of a world, only the GameObject is removed.
        /// </summary>
        public void Destroy()
        {
            if (GO != null)
                URemoveGO();

            if (World != null)
            {
                if (Storage == null)
                    World.EntityDespawned(this);
                RemoveFromWorld();
            }
        }

        /// <summary>
        /// Remove the client-flag from a method that is called from client-side
        /// but only called by server code.
        /// </summary>
        [Conditional("UNITY_ASSERTIONS")]
        protected void AssertServerCodePath(bool condition = false, string context = null)
        {
            // Because of the Conditional attribute, calls to this method are compiled only when
            // UNITY_ASSERTIONS is defined; a passing condition, or code not running as client,
            // logs nothing.
            if (!condition && g.IsClient)
            {
                if (context != null)
                    Debug.LogErrorFormat("{0} Illegal codepath on client. ({1})", this, context);
                else
                    Debug.LogErrorFormat("{0} Illegal codepath on client.", this);
            }
        }

        #region Actions

        /// <summary>
        /// SimulateFall blocks interaction as well as NotInteractable.
        /// </summary>
        public bool Interactable
        {
            get { return !TestFlag(EntityFlags.NotInteractable) && !TestFlag(EntityFlags.SimulateFall); }
        }

        /// <summary>
        /// Chooses the action offered with no item in hand. Prototype interactions are matched
        /// against the empty tag set first, then each module in attach order, taking the first
        /// module action that ShouldOfferAsAction accepts. selection is null when it returns false.
        /// </summary>
        public bool SelectAction(Player player, out YAction selection)
        {
            var emptyTagSet = TagSet.Get(KnownTags.Empty);

            var target = new ActionTarget(this);

            Interaction interaction;
            if (EntityPrototype.SelectInteraction(Prototype.Interactions, emptyTagSet, player, target, out interaction, false))
            {
                selection = interaction.Action;
                return true;
            }

            for (int i = 0; i < _moduleCount; i++)
            {
                var action = _modules[i].Module.SelectAction(player);
                if (action != null && action.ShouldOfferAsAction(player, target))
                {
                    selection = action;
                    return true;
                }
            }

            selection = null;
            return false;
        }

        /// <summary>
        /// Rechecks a previously selected action. If the prototype still selects the same action,
        /// the caller's interaction is replaced with the fresh one; otherwise modules are asked in
        /// order, and the first to confirm wins.
        /// </summary>
        public bool ConfirmAction(ref Interaction interaction, Player player)
        {
            var emptyTagSet = TagSet.Get(KnownTags.Empty);

            var target = new ActionTarget(this);

            Interaction selectedInteraction;
            if (EntityPrototype.SelectInteraction(Prototype.Interactions, emptyTagSet, player, target, out selectedInteraction, false) && selectedInteraction.Action == interaction.Action)
            {
                interaction = selectedInteraction;
                return true;
            }

            for (int i = 0; i < _moduleCount; i++)
                if (_modules[i].Module.ConfirmAction(player, ref interaction))
                    return true;

            return false;
        }

        /// <summary>
        /// Looks for an interaction between the player's active item and this entity, in order: the
        /// entity's interactions keyed by the item's class, the item's source interactions keyed by
        /// the entity's class, then modules. Without an active item it returns false. On failure
        /// selection is reset to a default Interaction, because the earlier calls may have written
        /// it.
        /// </summary>
        public bool SelectInteraction(Player context, out Interaction selection)
        {
            selection = new Interaction();

            if (context.ActiveItem == null)
                return false;

            var itemPrototype = context.ActiveItem.Prototype;
            var target = new ActionTarget(this);

            if (EntityPrototype.SelectInteraction(Prototype.Interactions, itemPrototype.Class, context, target, out selection, true))
                return true;

            if (EntityPrototype.SelectInteraction(itemPrototype.InteractionsAsSource, Prototype.Class, context, target, out selection, true))
                return true;

            for (int i = 0; i < _moduleCount; i++)
            {
                if (_modules[i].Module.SelectInteraction(itemPrototype.Class, context, out selection) && selection.Action.ShouldOfferAsAction(context, target))
                    return true;
            }

            selection = new Interaction();
            return false;
        }

        /// <summary>
        /// Follows the same three-step order as SelectInteraction; only the prototype-based steps
        /// require the same action and rewrite interaction, while a module confirmation leaves it
        /// as passed.
        /// </summary>
        public bool ConfirmInteraction(Player context, ref Interaction interaction)
        {
            if (context.ActiveItem == null)
                return false;

            Interaction selectedInteraction;
            var itemPrototype = context.ActiveItem.Prototype;
            var target = new ActionTarget(this);

            if (EntityPrototype.SelectInteraction(Prototype.Interactions, itemPrototype.Class, context, target, out selectedInteraction, true) && selectedInteraction.Action == interaction.Action)
            {
                interaction = selectedInteraction;
                return true;
            }

            if (EntityPrototype.SelectInteraction(itemPrototype.InteractionsAsSource, Prototype.Class, context, target, out selectedInteraction, true) && selectedInteraction.Action == interaction.Action)
            {
                interaction = selectedInteraction;
                return true;
            }

            for (int i = 0; i < _moduleCount; i++)
            {
                if (_modules[i].Module.ConfirmInteraction(interaction.Action, itemPrototype.Class, context, out selectedInteraction))
                    return true;
            }

            return false;
        }

        public Interaction[] Interactions
        {
            get { return Prototype.Interactions; }
        }

        /// <summary>
        /// True only while the entity is in a world, interactable and alive.
        /// </summary>
        public bool IsValidInteractionTarget
        {
            get
            {
                return World != null && Interactable && IsAlive;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Dispatches an event through three stages and stops at the first that returns true:
        /// registered handlers, then modules, then the built-in cases below. True means handled,
        /// and callers such as UCheckDeath treat it as suppressed. Events without a built-in case
        /// return false.
        /// </summary>
        public virtual bool HandleEvent(string evt, object data)
        {
            // The index advances only when the handler at i is still the same after the call; if
            // the call removed it, slot i is examined again so the entry now there is not skipped.
            for (var i = 0; i < _eventHandlerCount;)
            {
                var handler = _eventHandlers[i];
                if (handler.Handler(evt, data, handler.UserData))
                {
                    return true;
                }
                else if (_eventHandlers[i].Handler == handler.Handler &&
                         _eventHandlers[i].UserData == handler.UserData)
                {
                    ++i;
                }
            }
            
            // The same re-check covers a module that removes itself while handling the event.
            for (var i = 0; i < _moduleCount;)
            {
                var module = _modules[i].Module;
                if (module.HandleEvent(evt, data))
                    return true;
                else if (_modules[i].Module == module)
                    i++;
            }

            // Default death handling: entities outside a storage drop their loot and play the
            // destroy effect unless the cause is an explosion, and every entity except an animal
            // is destroyed here.
            if (evt == "_int.died")
            {
                bool doBreak = Storage == null;

                var instance = data as DamageInstance;

                if (doBreak)
                {
                    // note: if destroyed by explosion, the damage instance may be different
                    if (instance == null || instance.Cause != DamageCause.EXPLOSION)
                        EntityUtility.DropAssociatedLoot(Prototype.SourceElements, this, instance == null ? null : instance.Source as Player, true, instance.Cause);
                }

                if (!(this is Animal))
                {
                    if (doBreak)
                    {
                        // note: if destroyed by explosion, the damage instance may be different
                        if (instance == null || instance.Cause != DamageCause.EXPLOSION)
                            EntityUtility.PlayAndReplicateEffect(this, g.DB.ArtPresets.DestroyArt, ArtCategory.DEFAULT);
                    }
                    Destroy();
                }

                return true;
            }

            // Notifies the world and returns false, so UCheckDeath goes on to kill the entity.
            if (evt == "_int.zeroHp")
            {
                var instance = data as DamageInstance;
                World.OnEntityDestroyed.Invoke(this, instance);
                return false;
            }
            
            // Listeners are notified before the damage is applied; HandleDamageTaken then
            // mitigates it, applies it and checks for death.
            if (evt == "_int.damage")
            {
                var instance = data as DamageInstance;

                World.OnEntityDamaged.Invoke(this, instance);
                HandleDamageTaken(instance);
                return true;
            }

            // The admin kill goes through HandleDamageTaken like normal damage, so it is mitigated
            // by Resistances, HP is clamped at 0, and death still depends on CantDie and the
            // '_int.zeroHp' handlers.
            if (evt == "_int.kill")
            {
                var damage = new DamageInstance
                {
                    Cause = DamageCause.WRATH_OF_ADMIN,
                    Damage = 21474836f,
                    Type = DamageType._BEGIN,
                };
                HandleDamageTaken(damage);
                return true;
            }

            if (evt == "_int.disintegrate")
            {
                EntityUtility.PlayAndReplicateEffect(this, g.DB.ArtPresets.DisintegrateArt, ArtCategory.DEFAULT);
                Destroy();
                return true;
            }

            // Timing out removes the entity without effects or loot.
            if (evt == "_int.timed_out")
            {
                Destroy();
                return true;
            }

            // Despawn notifies the world and clears InGrid, returning false so the event never
            // counts as suppressed.
            if (evt == "_int.despawned")
            {
                World.EntityDespawned(this);
                SetFlag(EntityFlags.InGrid, false);
                return false;
            }

            // Raised by AddEntityToWorld on the master; forwards to the world.
            if (evt == "_int.spawned")
            {
                World.EntitySpawned(this);
                return false;
            }
            return false;
        }

        #endregion

        #region Serialization
        /// <summary>
        /// Requires ownedObject to name this entity as its storage; otherwise it logs and returns
        /// false. Removal is delegated to modules in order, and the first that reports success ends
        /// the search. The owned object's Storage field is not changed here.
        /// </summary>
        public virtual bool RemoveStoredObject(Entity ownedObject)
        {
            if (ownedObject.Storage != this)
            {
                Debug.LogError("{0} is not owned by {1}".Fmt(ownedObject, this));
                return false;
            }

            for (int i = 0; i < _moduleCount; i++)
            {
                if (_modules[i].Module.RemoveOwnedObject(ownedObject))
                    return true;
            }

            return false;
        }
      
        /// <summary>
        /// Thrown from inside a legacy deserializer to make DeserializeFromBinaryLegacy rebuild the
        /// record as an item entity; the fields carry the item prototype, stack count, replacement
        /// uid and color.
        /// </summary>
        public class ResetLegacyLootEntity: Exception
        {
            public AssetID LegacyLootedItemPrototype;
            public int Count;
            public Yuid OverrideUid;
            public ETextureColors Color;
        }

        /// <summary>
        /// Packs up to 16 flags into one ushort for the multiplayer layout. Writing reserves the
        /// ushort in place and fills it at EndWrite; reading loads it at BeginRead, before the data
        /// it describes. WriteBool and ReadBool must be called in exactly the same order. The
        /// struct is mutable and used as a local, so passing it by value would split the bit index
        /// between copies.
        /// </summary>
        public struct MpReplicator
        {
            public int _ptr;
            public int _nextBoolIndex;
            public ushort _packedBools;

            public void BeginWrite(BinarySerializer ds)
            {
                // Remembers where the flag word goes, so EndWrite can patch it once all flags are
                // known.
                _ptr = ds.Position;
                ds.Reserve(sizeof(ushort));
            }

            public void EndWrite(BinarySerializer ds)
            {
                ds.WriteAt(_ptr, _packedBools);
            }

            /// <summary>
            /// Flag n sets bit n, so the third flag written sets 0x4; only 16 bits exist.
            /// </summary>
            public void WriteBool(bool value)
            {
                if (value)
                {
                    _packedBools |= (ushort) (1 << _nextBoolIndex);
                }
                _nextBoolIndex++;
            }

            /// <summary>
            /// Position is written in full, while each zero rotation component and a scale of
            /// exactly 1 are sent as flags only. Example: rotation (0, 90, 0) with scale 1 writes
            /// flags true, false, true, true and a single float 90.
            /// </summary>
            public void WriteTransform(Entity entity, BinarySerializer bs)
            {
                bs.Write(entity.Position);
                var rot = entity.EulerAngles;

                WriteBool(rot.x == 0);
                WriteBool(rot.y == 0);
                WriteBool(rot.z == 0);
                if (rot.x != 0)
                    bs.Write(rot.x);
                if (rot.y != 0)
                    bs.Write(rot.y);
                if (rot.z != 0)
                    bs.Write(rot.z);

                float scale = entity.UniformScale;
                WriteBool(scale == 1);
                if(scale != 1)
                    bs.Write(scale);
            }

            /// <summary>
            /// The prefab id is skipped for entities with a spawn-chain module; ReadPrefab makes
            /// the same check, which works because modules are read before the prefab.
            /// </summary>
            public void WritePrefab(Entity self, BinarySerializer bs)
            {
                if (self.GetModule<SpawnChainBehaviorModule>() == null)
                    bs.Write((ushort) self.Prefab._id);
            }

            /// <summary>
            /// Sends HP fields only when they differ from the defaults: HP_MAX when it differs from
            /// the prototype's MaxHP, and HP when it differs from HP_MAX. Example: prototype max
            /// 100, entity max 100 and HP 40 write flags true, false and one float 40. MaxHP and HP
            /// are int-truncated values here.
            /// </summary>
            public void WriteHp(Entity self, BinarySerializer bs)
            {
                float maxHp = self.Prototype.MaxHP;
                float selfMaxHp = self.MaxHP;
                float selfHp = self.HP;

                WriteBool(maxHp == selfMaxHp);
                WriteBool(selfHp == selfMaxHp);
                if (maxHp != selfMaxHp)
                    bs.Write(selfMaxHp);
                if (selfHp != selfMaxHp)
                    bs.Write(selfHp);
            }

            public void BeginRead(BinaryDeserializer bs)
            {
                _packedBools = bs.ReadUShort();
            }

            public void EndRead(BinaryDeserializer bs)
            {
                
            }

            /// <summary>
            /// Reads flag n and advances, keeping the same sequence as WriteBool.
            /// </summary>
            public bool ReadBool()
            {
                var value = 0 != (_packedBools & (1 << _nextBoolIndex++));
                return value;
            }

            /// <summary>
            /// Mirror of WriteTransform: a set flag means the component is 0, or the scale is 1,
            /// and no float follows. Fields are written directly, so no block update or move event
            /// fires.
            /// </summary>
            public void ReadTransform(Entity entity, BinaryDeserializer ds)
            {
                entity._position = ds.ReadVector3();
                var rot = new Vector3(0, 0, 0);
                if (!ReadBool())
                    rot.x = ds.ReadFloat();
                if (!ReadBool())
                    rot.y = ds.ReadFloat();
                if (!ReadBool())
                    rot.z = ds.ReadFloat();
                entity._eulerAngles = rot;

                float scale = 1;
                if (!ReadBool())
                    scale = ds.ReadFloat();
                entity.UniformScale = scale;
            }

            /// <summary>
            /// A differing max resets both HP_MAX and HP to the read value before an optional HP
            /// override. When both flags are set nothing is read, and whatever HP_MAX and HP
            /// already hold remain, which after Initialize is the prototype's MaxHP.
            /// </summary>
            public void ReadHp(Entity self, BinaryDeserializer bu)
            {
                if (!ReadBool())
                {
                    var maxHp = bu.ReadFloat();
                    self._properties[(int)EntityProperties.HP_MAX] = maxHp;
                    self._properties[(int)EntityProperties.HP] = maxHp;
                }
                if (!ReadBool())
                    self._properties[(int)EntityProperties.HP] = bu.ReadFloat();
            }

            /// <summary>
            /// The PrefabReference is rebuilt from the ushort id against the prefab database.
            /// </summary>
            public void ReadPrefab(Entity self, BinaryDeserializer ds)
            {
                if (self.GetModule<SpawnChainBehaviorModule>() == null)
                {
                    var prefabId = ds.ReadUShort();
                    self.Prefab = new PrefabReference(g.DB.PrefabDb, (int) prefabId);
                }
            }
        }

        /// <summary>
        /// Marks a static deserializer as valid from the given format version until the next tagged
        /// method's version; InitializeEntityDeserializers collects these.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
        protected class BinaryDeserializerSinceVersionAttribute: Attribute
        {
            public readonly int Version;

            public BinaryDeserializerSinceVersionAttribute(int version)
            {
                Version = version;
            }
        }

        /// <summary>
        /// Each distinct KeyType gets its own static array, which lets a subclass have a separate
        /// table by returning DeserializerContainer of its own type from GetDeserializers.
        /// </summary>
        protected class DeserializerContainer<KeyType>
        {
            public static readonly DeserializerArray Value = new DeserializerArray(BinaryFormatVersion + 1);
        }

        /// <summary>
        /// Wraps a table indexed by format version; copies of the struct share the same array, so
        /// filling it through any copy fills the one table.
        /// </summary>
        protected struct DeserializerArray
        {
            public readonly VersionedBinaryDeserializer[] Deserializers;

            public DeserializerArray(int count)
            {
                Deserializers = new VersionedBinaryDeserializer[count];
            }
        }

        /// <summary>
        /// Reads a current-format record written by SerializeToBinary: the prototype asset id, then
        /// a length-prefixed body. An unknown prototype is skipped by that length and gives null.
        /// Initialize runs before the body is read, so modules made by facets are reused by
        /// ReadAndAttachModule. The entity comes back outside any world with a clean dirty mask.
        /// </summary>
        public static Entity Deserialize(BinaryDeserializer bu, ObjectReadContext context)
        {
            if (context.FormatVersion < LegacyVersionThreshold)
                throw new Exception("using new deserialize with old version");

            // prototype asset id
            var id = bu.ReadAndUpgradeEntityAssetId(context.FormatVersion);
            var proto = g.DB.GetEntity(id);
            if (proto == null)
            {
                context.LogError("Attempting to deserialize object with unknown id {0}", id);
                // The length counts the bytes after the length field: a length of 120 read at
                // position 200 leaves the reader at 204, so the body ends at 324.
                var pos = bu.ReadInt();
                pos += bu.Position;
                bu.Position = pos;
                return null;
            }

            var entity = proto.New();
            entity.Initialize(proto);
            // False means the body failed to read and was skipped; the partly built entity is
            // dropped.
            if (!entity.DeserializeFromBinary(bu, context))
                return null;

            entity.ClearDirtyFlags();
            return entity;
        }

        #region Serialization core

        /// <summary>
        /// Writes the prototype id, a 4-byte body length, then the body. The length is patched
        /// after the body is written and excludes the length field itself, matching how Deserialize
        /// and DeserializeFromBinary compute their skip limit.
        /// </summary>
        public void SerializeToBinary(BinarySerializer bu, ObjectWriteContext context)
        {
            bu.Write((int) Prototype.ID);

            // for cached loading
            int start = bu.Position;
            bu.Reserve(4);

            SerializeToBinaryImpl(bu, context);

            bu.WriteAt(start, bu.Position - start - 4);
        }

        /// <summary>
        /// Read and create serialized module
        /// </summary>
        public static EntityModule ReadAndAttachModule(Entity host, BinaryDeserializer bu, ObjectReadContext context)
        {
            // The multiplayer layout uses a one-byte type code and the save layout a four-byte
            // one, mirroring SerializeToBinaryImpl.
            int hash = context.IsMpReplicate
                ? bu.ReadByte()
                : bu.ReadInt();
            var serializedType = context.TypeMap[hash];

            serializedType = ExchangeModuleDueToBackCompatibility(host, serializedType);

            var type = serializedType.Type;
            if (type == null)
                throw new Exception("unknown module type");

            // Reuses a module the prototype facets already attached (any matching subclass
            // counts), so saved data overwrites defaults instead of creating a duplicate.
            var m = host.GetModule(type);
            if (m == null)
            {
                m = (EntityModule) Activator.CreateInstance(type);
                host.AddModuleUnchecked(m);
            }

            // The module reads with the format version recorded for its type in the stream's type
            // map.
            m.DeserializeFromBinary(bu, context, serializedType.BinaryFormatVersion);

            return m;
        }

        /// <summary>
        /// Applies only to display-block prototypes: any serialized module type other than
        /// Enn_LampNode is read as Enn_LampNode, with the other type-info fields left at their
        /// defaults. Every other prototype keeps the type as serialized.
        /// </summary>
        private static SerializedTypeInfo ExchangeModuleDueToBackCompatibility(Entity host, SerializedTypeInfo moduleInfo)
        {
            if((int)host.Prototype.ID != EntityPrototype.ID_DISPLAY_BLOCK)
                return moduleInfo;

            // no need to replace
            if(moduleInfo.Type == typeof(Enn_LampNode))
                return moduleInfo;
            
            return new SerializedTypeInfo
            {
                Type = typeof(Enn_LampNode)
            };
        }

        /// <summary>
        /// Oldest object header: the uid, then a uint and a float that are read and discarded to
        /// keep the stream aligned.
        /// </summary>
        public static void DeserializeObjectLegacy(Entity a, BinaryDeserializer bu, ObjectReadContext context)
        {
            a.Uid = new Yuid(bu.ReadUInt());
            bu.ReadUInt();
            bu.ReadFloat();
        }

        /// <summary>
        /// Entity part of a record older than LegacyVersionThreshold. Only the object header
        /// (uid and two unused values) is known for that layout; whatever follows is left to the
        /// caller's body-length skip.
        /// </summary>
        public static void DeserializeEntityLegacy(Entity a, BinaryDeserializer bu, ObjectReadContext context)
        {
            DeserializeObjectLegacy(a, bu, context);
        }

        /// <summary>
        /// Reads an entity record written before LegacyVersionThreshold: the prototype id, then a
        /// body read by DeserializeFromBinaryLegacy. An unknown prototype is skipped by its body
        /// length (a ushort before format 13, an int after) and gives null.
        /// </summary>
        public static Entity DeserializeLegacy(BinaryDeserializer bu, ObjectReadContext context)
        {
            var id = bu.ReadAndUpgradeEntityAssetId(context.FormatVersion);
            var proto = g.DB.GetEntity(id);
            if (proto == null)
            {
                context.LogError("Attempting to deserialize legacy object with unknown id {0}", id);
                var length = context.FormatVersion >= 13 ? bu.ReadInt() : bu.ReadUShort();
                bu.Position = bu.Position + length;
                return null;
            }

            var entity = proto.New();
            entity.InitializeLegacy(proto);
            if (!entity.DeserializeFromBinaryLegacy(bu, context))
                return null;

            entity.ClearDirtyFlags();
            return entity;
        }

        // more partial initialization
        public void InitializeLegacy(EntityPrototype proto)
        {
            Initialize(proto);
        }

        /// <summary>
        /// Legacy heat source: the object header, then an int temperature, which is discarded when
        /// the prototype gave the entity no HeatSourceModule.
        /// </summary>
        public static void DeserializeHeatSourceLegacy(Entity a, BinaryDeserializer bu, ObjectReadContext context)
        {
            DeserializeEntityLegacy(a, bu, context);
            var heat = bu.ReadInt();
            var hsm = a.GetModule<HeatSourceModule>();
            if (hsm != null)
                hsm.Temperature = heat;
        }

        /// <summary>
        /// Reads the body of a pre-threshold record. The length prefix is a ushort before format 13
        /// and an int from then on, and the skip limit marks the end of the body.
        /// </summary>
        public bool DeserializeFromBinaryLegacy(BinaryDeserializer bu, ObjectReadContext context)
        {
            var skipLimit = context.FormatVersion >= 13
                ? bu.ReadInt()
                : bu.ReadUShort();
            skipLimit += bu.Position;

            try
            {
                VersionedBinaryDeserializer deserializer = null;

                var legacyDeserializerName = Prototype.LegacyDeserializerName;
                // Pre-threshold prototypes naming a legacy deserializer must find it in
                // _legacyDeserializers, or the load fails. The deserializer found there reads the
                // stream before it is checked against the skip limit.
                if (context.FormatVersion < LegacyVersionThreshold && !string.IsNullOrEmpty(legacyDeserializerName))
                {
                    // uses a different deserializer
                    if (!_legacyDeserializers.TryGetValue(legacyDeserializerName, out deserializer))
                        throw new Exception("can't deserialize object: unrecognized legacy deserializer " +
                                            legacyDeserializerName);
                    deserializer.Invoke(this, bu, context);
                }
                else
                {
                    try
                    {
                        // use default, prefer newer one
                        deserializer = GetDeserializers().Deserializers[context.FormatVersion];
                        deserializer.Invoke(this, bu, context);
                    }
                    catch (ResetLegacyLootEntity e)
                    {
                        // The record described a loot item: the entity is reinitialized as that
                        // item, and because the rest of the body belongs to the old layout, the
                        // reader jumps to the end of the body.
                        LegacyConvertSelfFromLootInstance(context, e.LegacyLootedItemPrototype, e.Count, e.OverrideUid, e.Color);
                        bu.Position = skipLimit;
                    }
                }

                // Any difference from the expected end goes to HandleDeserializationMissmatch; the
                // base version throws, and the general catch below turns that into a false result
                // with the reader moved to the end.
                if (bu.Position != skipLimit)
                    HandleDeserializationMissmatch(bu.Position, skipLimit);

                return true;
            }
            catch (PartialDeserializationException e)
            {
                // ignore, e. g. attempt to read missing c#type or otherwise handleable error
                // skip to the expected location automatically
                Debug.LogException(e);
                // Partial failures keep the entity: log, skip to the end of the body and return
                // true.
                context.LogError("partial object deserialization: {0} \n{1}", this, e);
                bu.Position = skipLimit;
                return true;
            }
            catch (Exception e)
            {
                // Other errors also skip the rest of the body, so the caller can read the next
                // record, but they report failure.
                context.LogError("can't deserialize object {0}", e);
                bu.Position = skipLimit;
                return false;
            }

        }
        
        #endregion

        /// <summary>
        /// Writes the record body in one of two layouts. The save layout holds the uid, two -1
        /// placeholders, an int module count, an int type code plus data for each module, a name
        /// flag and name, position, euler angles, scale, adornments, HP, HP_MAX, a prefab flag and
        /// prefab name, and the flags int. The multiplayer layout uses the packed flag word, byte
        /// counts and codes, and compressed transform, HP and prefab.
        /// </summary>
        protected virtual void SerializeToBinaryImpl(BinarySerializer bu, ObjectWriteContext context)
        {
            var replicator = new MpReplicator();

            bu.Write(Uid.Value);

            // The two placeholders occupy the two 4-byte values that DeserializeEntity reads and
            // discards in the save layout.
            if (!context.IsMpReplicate)
            {
                bu.Write(-1);
                bu.Write(-1);
            }
            else
            {
                replicator.BeginWrite(bu);
            }


            // moved from subobjs when we started dealing with direct subobjects
            {
                // Save modules
                if (context.IsMpReplicate)
                    bu.Write((byte) _moduleCount);
                else
                    bu.Write(_moduleCount);
                var modStart = bu.Position;
                // Type codes come from the context; GetTypeCodeOrThrow fails the write for a
                // module type the context does not know.
                for (int i = 0; i < _moduleCount; i++)
                {
                    var moduleTypeCode = context.GetTypeCodeOrThrow(_modules[i].ModuleType);
                    if (context.IsMpReplicate)
                        bu.Write((byte) moduleTypeCode);
                    else
                        bu.Write(moduleTypeCode);

                    var start = bu.Position;
                    
                    _modules[i].Module.SerializeToBinary(bu, context);
                }
               
            }

            // The name is written only when set and different from the prototype's name; an empty
            // m_Name makes Name equal the prototype name, so it is not written either.
            if (m_Name != null && !string.Equals(Name, Prototype.Name))
            {
                if (context.IsMpReplicate)
                    replicator.WriteBool(true);
                else
                    bu.Write(true);
                
                bu.Write(m_Name);
            }

            else if (context.IsMpReplicate)
                replicator.WriteBool(false);
            else
                bu.Write(false);

            var start_ = bu.Position;

            if (context.IsMpReplicate) 
                replicator.WriteTransform(this, bu);
            else
            {
                bu.Write(Position);
                bu.Write(EulerAngles);
                bu.Write(UniformScale);    
            }

            // optimization (shared instance on most entities)
            if (!context.IsMpReplicate || Prototype.HasColorVariants)
            {
                // In the multiplayer layout adornments are sent only for prototypes with color
                // variants; the reader makes the same test, so both sides must agree on the
                // prototype.
                bu.Write(Adornments._low);
                bu.Write(Adornments._high);
            }

            if (context.IsMpReplicate)
                replicator.WriteHp(this, bu);
            else
            {
                bu.Write(_GetProperty((int) EntityProperties.HP));
                bu.Write(_GetProperty((int) EntityProperties.HP_MAX));    
            }

            start_ = bu.Position;

            // optimalization (avoid pretty neat collision)
            if (context.IsMpReplicate)
            {
                // Multiplayer: the prototype's prefab id as a ushort, or nothing for spawn-chain
                // entities.
                replicator.WritePrefab(this, bu);
            }
            else if (this.GetModule<SpawnChainBehaviorModule>() == null)
            {
                // false means a prefab name follows; true means the entity has a spawn-chain
                // module and no prefab is written.
                bu.Write(false);
                if (!context.IsMpReplicate)
                    bu.Write(g.DB.PrefabDb.Get(Prefab).first);
                else if (this.Prototype.WorldPrefabs.Length > 1)
                {
                    bu.Write((byte) EntityUtility.GetPrototypePrefabIndex(this));
                }
            }
            else
            {
                bu.Write(true);
            }
            
            // Flags close the record; both layouts write them as a full int.
            bu.Write((int) Flags);

            // Patches the flag word at the position reserved by BeginWrite, so every WriteBool
            // must happen before this.
            if (context.IsMpReplicate)
                replicator.EndWrite(bu);
        }

        /// <summary>
        /// Reads records from format 26 up to the next tagged version, in the same order
        /// SerializeToBinaryImpl writes. It also skips fields that older formats carried and newer
        /// ones dropped, and in save loads it rescales HP to the current prototype maximum.
        /// </summary>
        [BinaryDeserializerSinceVersion(26)]
        protected static void DeserializeEntity(Entity a, ylands.persistence.BinaryDeserializer bu, ObjectReadContext context)
        {
            a.Uid = new Yuid(bu.ReadUInt());

            #region Mp init
            MpReplicator replicator = default(MpReplicator);

            if (context.IsMpReplicate)
            {
                replicator.BeginRead(bu);
            }
            else
            {
                // es-cache payload stuff
                if (context.FormatVersion < 29)
                    new Yuid(bu.ReadUInt());
                // Save layout header: before 29 a uid and one float, from 29 on two floats; all
                // are discarded. These two 4-byte values are where SerializeToBinaryImpl writes
                // its two -1 placeholders.
                bu.ReadFloat();
                if(context.FormatVersion >= 29)
                    bu.ReadFloat(); 
            }
#endregion

            int mc;
            if (context.IsMpReplicate)
                mc = bu.ReadByte();
            else
                mc = bu.ReadInt();

            // Modules are read before the name, transform and prefab, so later checks such as
            // ReadPrefab's spawn-chain test see the full module set.
            for (int i = 0; i < mc; i++)
                ReadAndAttachModule(a, bu, context);

            // The name flag comes from the packed word in multiplayer and from a bool in the
            // stream otherwise.
            if (context.IsMpReplicate && replicator.ReadBool() || !context.IsMpReplicate && bu.ReadBool())
            {
                a.m_Name = bu.ReadString();
            }

            if (context.IsMpReplicate)
                replicator.ReadTransform(a, bu);
            else
            {
                a._position = bu.ReadVector3();
                a._eulerAngles = bu.ReadVector3();
                a.UniformScale = bu.ReadFloat();
            }

            if (!context.IsMpReplicate || a.Prototype.HasColorVariants)
            {
                a.Adornments._low = bu.ReadUInt();
                a.Adornments._high = bu.ReadUInt();
            }

            #region HP
            if (context.IsMpReplicate)
                replicator.ReadHp(a, bu);
            else
            {
                a._properties[(int) EntityProperties.HP] = bu.ReadFloat();
                a._properties[(int) EntityProperties.HP_MAX] = bu.ReadFloat();

                // On save loads, a stored maximum that no longer matches the prototype is
                // replaced, and HP keeps its proportion: a saved 50 of 200 with a prototype max of
                // 100 gives 25 of 100. The ratio uses the int-truncated HP and MaxHP.
                if (context.IsSaveLoad)
                {
                    // reset hp to max based on prototype hp
                    float expectedMaxHP = a.Prototype.MaxHP;
                    if (a._properties[(int)EntityProperties.HP_MAX] != expectedMaxHP)
                    {
                        float percentage = (float)a.HP / (float)a.MaxHP;
                        a._properties[(int)EntityProperties.HP_MAX] = expectedMaxHP;
                        a._properties[(int)EntityProperties.HP] = expectedMaxHP * percentage;
                    }
                }
            }
            

            // Format-specific leftovers: a byte in formats 29–36, a float before 37, and an int in
            // 27–36; they are read only to advance the stream.
            if (context.FormatVersion >= 29 && context.FormatVersion < 37)
            {
                bu.ReadByte();
            }

            if (context.FormatVersion < 37)
            {
                bu.ReadFloat();
            }

            if (context.FormatVersion >= 27 && context.FormatVersion < 37)
            {
                new TimerHandle { Value = bu.ReadInt() };
            }
#endregion

            if (context.IsMpReplicate)
                replicator.ReadPrefab(a, bu);
            else
            {
                // false means a prefab name follows. An empty name keeps the prefab already set,
                // or uses the prototype's first world prefab if that one is invalid. A name not
                // found among the prototype's world prefabs is also replaced by the first one and
                // logged.
                if (!bu.ReadBool())
                {
                    var prefabName = bu.ReadString();
                    if (string.IsNullOrEmpty(prefabName))
                    {
                        // ORIENTATIONFIX since 37, prefabs are serialized by name

                        // this is early version where prefabs are optional for some entities,
                        // eg. pickable rocks just generically fall and destroyed by the cluster dynamic
                        var prefab = a.Prefab;
                        if (!prefab.IsValid)
                        {
                            // in such case, fallback to the first one
                            a.Prefab = a.Prototype.WorldPrefabs[0];
                            context.LogVersionUpdateInfo("resetting to default prefab: {0}", a.Prefab.Name);
                        }
                    } else
                    {
                        PrefabReference newRef = PrefabReference.INVALID;
                        for (int i = 0; i < a.Prototype.WorldPrefabs.Length; i++)
                        {
                            if (a.Prototype.WorldPrefabs[i].Name == prefabName)
                            {
                                newRef = a.Prototype.WorldPrefabs[i];
                                break;
                            }
                        }

                        if (!newRef.IsValid)
                        {
                            newRef = a.Prototype.WorldPrefabs[0];
                            context.LogVersionUpdateInfo("replaced missing prefab {0} -> {1}", prefabName, newRef.Name);
                        }
                        a.Prefab = newRef;
                    }
                }
            }

            // Flags are replaced wholesale, including any that Initialize set, such as
            // NotAttackable.
            a.Flags = (EntityFlags) bu.ReadInt();
        }

        #endregion Serialization

        /// <summary>
        /// Gets or adds module T and lets it read legacy data with module format version 0.
        /// </summary>
        private static void ReadModuleFromLegacyData<T>(Entity self, BinaryDeserializer bu, ObjectReadContext context) where T: EntityModule, new()
        {
            var module = self.GetModule<T>();
            if (module == null)
            {
                module = new T();
                self.AddModule(module);
            }

            module.DeserializeFromBinary(bu, context, 0);
        }

        /// <summary>
        /// Each concrete entity type must override this to return its own DeserializerContainer
        /// table; InitializeEntityDeserializers logs an error when the override is missing.
        /// </summary>
        protected virtual DeserializerArray GetDeserializers()
        {
            return DeserializerContainer<Entity>.Value;
        }

        /// <summary>
        /// Thrown by readers for recoverable problems; the catching code logs it, skips the body
        /// and keeps the entity.
        /// </summary>
        protected class PartialDeserializationException: Exception
        {
            public PartialDeserializationException(Exception cause) : base("partial deserialization", cause)
            {
            }
        }

        /// <summary>
        /// Receives the current position and the expected end; the base throws with the byte
        /// difference bound − pos, so a reader that stopped 4 bytes short reports 4. Subclasses may
        /// override it.
        /// </summary>
        protected virtual void HandleDeserializationMissmatch(int pos, int bound)
        {
            throw new Exception("read missmatch by {0} when deserializing {1}".Format(bound - pos, this));
        }

        /// <summary>
        /// Signature that every tagged deserializer method must match.
        /// </summary>
        protected delegate void VersionedBinaryDeserializer(Entity data, BinaryDeserializer bu,
            ObjectReadContext context);

        /// <summary>
        /// Rebuilds this entity as an item from a legacy loot record. The uid, position, rotation
        /// and scale are saved first because Initialize resets the uid and scale. Throws when the
        /// item prototype is unknown or lacks an Item module; an out-of-range count is logged and
        /// set to 1.
        /// </summary>
        private void LegacyConvertSelfFromLootInstance(ObjectReadContext context, AssetID legacyLootId, int count, Yuid overrideUid, ETextureColors color)
        {
            var self1 = this;
            var uid = self1.Uid;
            var pos = self1.Position;
            var euler = self1.EulerAngles;
            var scale = self1.UniformScale;

            var lid = ItemPrototype.UpdateAssetIdToCurrentVersion(legacyLootId, context.FormatVersion);
            var proto = g.DB.GetEntity(lid);
            if (proto == null)
                throw new Exception("missing legacy id " + legacyLootId);

            Initialize(proto); // also calls proto.setupinstance who might register item in the content table

            var item = GetModule<Item>();
            if (item == null)
                throw new Exception(
                    "expected ItemPrototype Facet on {0} ({1}) ".Fmt(proto.ID, proto.Name));

            // Valid counts run from 1 to the item's MaxStackCount inclusive; 0 or MaxStackCount +
            // 1 both become 1.
            if (count < 1 || count > item.Prototype.MaxStackCount)
            {
                context.LogError("partial object deserialization: invalid count {0} for item {1}", count, item.Prototype);
                count = 1;
            }

            item._count = count;
            item.CustomColor = color;
            // A valid override uid from the record takes precedence over the uid read earlier.
            Uid = overrideUid.IsValid ? overrideUid : uid;
            _position = pos;
            EulerAngles = euler;
            UniformScale = scale;
        }

        /// <summary>
        /// Reads a current-format body using this type's table entry for the context's format
        /// version. The skip limit is computed right after the int length, so it points at the end
        /// of the body. Partial failures return true and others false; in both cases the reader
        /// ends at the skip limit.
        /// </summary>
        private bool DeserializeFromBinary(BinaryDeserializer bu, ObjectReadContext context)
        {
            int skipLimit = bu.ReadInt();
            skipLimit += bu.Position;

            var deserializers = GetDeserializers();

            try
            {
                var deserializer = deserializers.Deserializers[context.FormatVersion];
                deserializer.Invoke(this, bu, context);

                if (bu.Position != skipLimit)
                    HandleDeserializationMissmatch(bu.Position, skipLimit);
            }
            catch (PartialDeserializationException e)
            {
                // ignore, e.g. attempt to read missing c#type or otherwise handleable error
                
                Debug.LogException(e);
                context.LogError("{0} deserialized partially\n{1}", this, e);
                bu.Position = skipLimit;
            }
            catch (Exception e)
            {
                // other errors
                context.LogError("error deserializing object {0}", e);
                bu.Position = skipLimit;
                return false;
            }
            return true;
        }

        #region Dynamic initialization

        /// <summary>
        /// Scans all loaded assemblies for concrete Entity subclasses, creates an instance of each
        /// with Activator.CreateInstance to reach its GetDeserializers table, and fills that table
        /// from the type's tagged methods. Each concrete subclass therefore needs a constructor
        /// that CreateInstance can call without arguments.
        /// </summary>
        private static void InitializeEntityDeserializers()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                foreach (var type in assembly.GetLoadableTypes())
                {
                    if (type.IsAbstract || !typeof(Entity).IsAssignableFrom(type))
                        continue;

                    var dm = type.GetMethod("GetDeserializers",
                        BindingFlags.Instance | BindingFlags.NonPublic);
                    if (dm == null)
                    {
                        Debug.LogError("type " + type.Name + " missing the deserializers method");
                        continue;
                    }

                    var instance = (Entity)Activator.CreateInstance(type);
                    var deserializers = instance.GetDeserializers().Deserializers;
                    InitializeEntityDeserializers(type, deserializers);
                }
            }
        }


        /// <summary>
        /// Collects static non-public methods declared on entityType itself (DeclaredOnly excludes
        /// inherited ones) that carry BinaryDeserializerSinceVersion. It sorts them by version and
        /// gives each the range up to the next version: methods tagged 26 and 40 fill slots 26–39
        /// and 40–45, leaving slots below 26 unchanged. Duplicate versions and wrong signatures are
        /// logged and skipped.
        /// </summary>
        private static void InitializeEntityDeserializers(Type entityType, VersionedBinaryDeserializer[] deserializers)
        {

            const BindingFlags deserializerMethodAttributes = BindingFlags.Static | BindingFlags.NonPublic |
                                                              BindingFlags.DeclaredOnly;
            var methods = entityType.GetMethods(deserializerMethodAttributes);

            // find deserializers in this type
            var sinceMethods = new List<Tuple<int, MethodInfo>>();
            var expectedDelegateMethodInfo = typeof(VersionedBinaryDeserializer).GetMethod("Invoke");
            foreach (var methodInfo in methods)
            {
                var attribute = methodInfo.GetAttribute<BinaryDeserializerSinceVersionAttribute>(false);
                if (attribute == null)
                    continue;

                var idx = sinceMethods.FindIndex(x => x._1 == attribute.Version);
                if (sinceMethods.FindIndex(x => x._1 == attribute.Version) >= 0)
                {
                    Debug.LogError("Duplicate save version tags for '" + methodInfo.Name + "' and '" +
                                   sinceMethods[idx]._2.Name + "' in '" + entityType.Name + "'");
                    continue;
                }

                if (!methodInfo.SignatureMatches(expectedDelegateMethodInfo))
                {
                    Debug.LogError("method " + methodInfo.Name + " in " + entityType.Name +
                                 " is designated as deserializer but does not match signature");
                    continue;
                }

                sinceMethods.Add(Tuple.Create(attribute.Version, methodInfo));
            }

            sinceMethods.SortBy(x => x._1);

            for (int i = 0; i < sinceMethods.Count; ++i)
            {
                var mi = sinceMethods[i]._2;
                var d = (VersionedBinaryDeserializer) Delegate.CreateDelegate(typeof(VersionedBinaryDeserializer), mi);

                var start = sinceMethods[i]._1;
                // The last method covers every version up to BinaryFormatVersion inclusive.
                var end = ((i + 1 < sinceMethods.Count) ? sinceMethods[i + 1]._1 : BinaryFormatVersion + 1);

                for (var version = start; version < end; version++)
                {
                    deserializers[version] = d;
                }
            }

            // Without an override, GetDeserializers returns the base class table, which is where
            // this type's methods were just written.
            if (!entityType.OverridesMethod("GetDeserializers", EmptyArray<Type>.Instance))
            {
                Debug.LogErrorFormat("no override for GetDeserializers in {0}", entityType.Name);
            } 
        }
        #endregion

        #region Position and World

        /// <summary>
        /// Copies rotation and position back from the Transform through the property setters, so
        /// block membership and world events are updated.
        /// </summary>
        public void _LoadDataFromTransform()
        {
            EulerAngles = Transform.eulerAngles;
            Position = Transform.position;
        }

        /// <summary>
        /// Sets Position and, when propagate is true and a Transform exists, mirrors it to the
        /// Transform: the world position for a free entity, or the local position inside a storage,
        /// because Position is then relative to the container.
        /// </summary>
        public void _SetGlobalPosition(Vector3 destination, bool propagate = true)
        {
            Position = destination;
            if (propagate && Transform != null)
            {
                if (_storage == null)
                    Transform.position = destination;
                else
                    Transform.localPosition = destination;
            }
        }

        /// <summary>
        /// Applies the same free-or-stored rule as _SetGlobalPosition, for rotation.
        /// </summary>
        public void _SetGlobalRotation(Vector3 rotation, bool propagate = true)
        {
            EulerAngles = rotation;
            if (Transform != null && propagate)
            {
                if (_storage == null)
                    Transform.eulerAngles = rotation;
                else
                    Transform.localEulerAngles = rotation;
            }
        }

        public virtual void Relocate(Vector3 destination, bool propagate = true)
        {
            _SetGlobalPosition(destination, propagate);
            FireRelocateOrReorient();
        }

        public virtual void RelocateAndOrientate(Vector3 position, Vector3 euler, bool propagate)
        {
            _SetGlobalPosition(position, propagate);
            _SetGlobalRotation(euler, propagate);
            FireRelocateOrReorient();
        }

        /// <summary>
        /// Static entities broadcast their new position and orientation as a world update, while
        /// units do not; every module is told afterwards.
        /// </summary>
        protected void FireRelocateOrReorient()
        {
            if (IsStatic)
                WuMoveStaticEntity.Fire(this, Position, Orientation, EntityActivationFlags.None);

            for (int i = 0; i < _moduleCount; i++)
                _modules[i].Module.OnRelocateOrReorient();
        }

        public void Orientate(UnityEngine.Quaternion orientation, bool propagate = true)
        {
            Orientate(orientation.eulerAngles, propagate);
        }

        public virtual void Orientate(Vector3 euler, bool propagate = true)
        {
            _SetGlobalRotation(euler, propagate);
            FireRelocateOrReorient();
        }

        [ScriptAttribute(Name = "Position", Description = "")]
        [Vector3TypeAttribute(Type = Vector3Type.Position)]
        public Vector3 Position
        {
            get { return _position; }
            // An equal value does nothing. Otherwise, inside a world, block membership is updated
            // before OnEntityMoved fires with the old position, so listeners already see the
            // entity in its new block.
            protected set
            {
                if (_position != value)
                {
                    var oldPosition = _position;
                    _position = value;
                    if (World != null)
                    {
                        _UpdateBlockStorage();
                        World.OnEntityMoved.Invoke(this, oldPosition);
                    }
                }
            }
        }

        [ScriptAttribute(Name = "Rotation", Description = "")]
        [Vector3TypeAttribute(Type = Vector3Type.Rotation)]
        public Vector3 EulerAngles
        {
            get { return _eulerAngles; }
            // Only a changed value fires OnEntityRotated, and only while the entity is in a world.
            protected set
            {
                if (_eulerAngles != value)
                {
                    _eulerAngles = value;
                    if (World != null)
                        World.OnEntityRotated.Invoke(this);
                }
            }
        }

        public UnityEngine.Quaternion Orientation
        {
            get { return UnityEngine.Quaternion.Euler(EulerAngles); }
            protected set { EulerAngles = value.eulerAngles; }
        }

        /// <summary>
        /// Same as StorageBlock; it is null while the entity is in a storage or outside a world,
        /// and the Resident* properties read through it.
        /// </summary>
        public WorldBlockData Block
        {
            get { return _storageBlock; }
        }

        public TerrainEngine.TerrainBlock ResidentTerrainBlock
        {
            get { return Block.TerrainBlock; }
        }

        public VectorI3 ResidentBlockIndex
        {
            get { return Block.Position; }
        }

        public VectorI3 ResidentWorldVoxel
        {
            get { return World.TerrainInfo.GetVoxelFromWorldPosition(Position); }
        }

        public VectorI3 ResidentBlockVoxel
        {
            get { return World.TerrainInfo.GetVoxelFromWorldPosition(Position); }
        }

        /// <summary>
        /// Keeps the entity registered in the block under its current position and skips stored
        /// entities. Requires World, since the block comes from it. The entity moves to another
        /// block only when its block cell changes.
        /// </summary>
        public void _UpdateBlockStorage()
        {
            if (Storage != null)
                return;

            var blockGrid = TerrainEngine.TerrainInformation.GetBlockFromWorldPositionStatic(Position);
            if (StorageBlock == null || StorageBlock.Position != blockGrid)
            {
                if (StorageBlock != null)
                    StorageBlock.RemoveEntity(this);
                StorageBlock = World.GetBlockData(blockGrid, true);
                StorageBlock.AddEntity(this);
            }
        }

        [ScriptAttribute(Name = "Current HP", Description = "")]
        public int HP
        {
            // The getter truncates toward zero, so a stored 12.7 reads as 12; the setter stores
            // the int as a float and marks it dirty.
            get { return (int)_GetProperty((int)EntityProperties.HP); }
            set { SetProperty((int)EntityProperties.HP, value); }
        }

        public int MaxHP
        {
            get { return (int)_GetProperty((int)EntityProperties.HP_MAX); }
            set { SetProperty((int)EntityProperties.HP_MAX, value); }
        }

        /// <summary>
        /// Wraps AddEntityToWorld in the world's create-event spooling: the value returned by
        /// BeginSpoolingEntityCreateEvents is passed unchanged to EndSpoolingEntityCreateEvents.
        /// </summary>
        public virtual void AddToWorld(WorldData world, Entity storage)
        {
            bool topLevel = EntityStorageHelperBegin(world);
            AddEntityToWorld(world, storage);
            EntityStorageHelperEnd(world, topLevel);
        }

        /// <summary>
        /// Throws for an entity disposed by RemoveFromWorld. Otherwise it assigns a uid when empty,
        /// sets World and Storage, places a free entity in a block and notifies modules. On the
        /// master it raises '_int.spawned' for block entities and for stored ones whose container
        /// allows picking. The dirty mask is cleared last, discarding changes made during setup.
        /// </summary>
        protected void AddEntityToWorld(WorldData world, Entity storage)
        {
            if ((Flags & EntityFlags.Disposed) != 0)
                throw new Exception("adding disposed entity to world: " + this);

            if (Uid.IsEmpty)
                Uid = world._AllocateYuid();

            world._registerRuntimeEntity(this);
            World = world;
            Storage = storage;
            _UpdateBlockStorage();

            for (int i = 0; i < _moduleCount; i++)
                _modules[i].Module.OnAddedToWorld();

            if (g.IsMaster && (StorageBlock != null || Storage != null && Storage.AllowPickingStoredItems()))
                HandleEvent("_int.spawned", null);

            _dirtyProperties = 0;
        }

        protected static bool EntityStorageHelperBegin(WorldData world)
        {
            return world.BeginSpoolingEntityCreateEvents();
        }

        protected static void EntityStorageHelperEnd(WorldData world, bool topLevel)
        {
            world.EndSpoolingEntityCreateEvents(topLevel);
        }

        /// <summary>
        /// Inverse of AddEntityToWorld: leaves the block or the container, notifies modules,
        /// unregisters from the world and clears World, Storage, StorageBlock and the dirty mask.
        /// It sets Disposed, so the entity cannot be added to a world again, and it requires World
        /// to be set.
        /// </summary>
        public virtual void RemoveFromWorld()
        {
            if (StorageBlock != null)
                StorageBlock.RemoveEntity(this);
            else if (Storage != null && !Storage.RemoveStoredObject(this))
                Debug.LogErrorFormat("failed to remove item {0} from it's owner {1}", this, Storage);

            for (int i = 0; i < _moduleCount; i++)
                _modules[i].Module.OnRemovedFromWorld();

            World._unregisterRuntimeEntity(this);
            World = null;
            Storage = null;
            StorageBlock = null;
            _dirtyProperties = 0;
            Flags |= EntityFlags.Disposed;
        }

        /// <summary>
        /// Creates the GameObject through GOFactory and makes sure it has the script type from
        /// GetAttachedScriptType. It wires Transform and the script to this entity before running
        /// the OnGOAssigned hook, module hooks and the world event. Refuses, with a log, when the
        /// entity is not in a world or already has a script.
        /// </summary>
        public bool UAssignGO()
        {
            if (World == null)
            {
                Debug.LogError("Entity " + this + " is not in world");
                return false;
            }

            if (Script != null)
            {
                Debug.LogWarning("Entity " + this + " already has a script attached");
                return false;
            }

            GO = GOFactory.Create(this);
            Script = (CEntityScript)MiscExtensions.AddMissingComponent(GO, GetAttachedScriptType());
            // GO is taken again from the script, so later code uses the object the component
            // actually lives on.
            GO = Script.gameObject;
            Transform = GO.transform;
            Script.AttachModel(this);
            OnGOAssigned();

            for (int i = 0; i < _moduleCount; i++)
                _modules[i].Module.OnGoAttached();

            World.OnEntityGoAssigned.Invoke(this);
            return true;
        }

        protected virtual void OnGOAssigned()
        {
        }

        /// <summary>
        /// Detaches in reverse: hooks and the script detach run while GO is still set, then the
        /// world is notified and references are cleared, and only then does GOFactory destroy the
        /// object.
        /// </summary>
        public bool URemoveGO()
        {
            if (UnityObjectExtensions.IsNull(Script))
            {
                Debug.LogErrorFormat("Removing entity without go. {0}", this);
                return false;
            }

            OnGORemoved();
            Script.DetachModel();
            World.OnEntityGoRemoved.Invoke(this);

            var go = GO;
            GO = null;
            Transform = null;
            Script = null;
            GOFactory.Destroy(go, this);
            return true;
        }

        protected virtual void OnGORemoved()
        {
            for (int i = 0; i < _moduleCount; i++)
                _modules[i].Module.OnGoRemoved();
        }

        /// <summary>
        /// Subclasses return their own CEntityScript subtype; UAssignGO adds it when the GameObject
        /// lacks it.
        /// </summary>
        protected virtual Type GetAttachedScriptType()
        {
            return typeof(CEntityScript);
        }

        public void _SetFlag(EntityFlags flags, bool value)
        {
            SetFlag(flags, value);
        }

        /// <summary>
        /// Sets or clears all bits in flags at once.
        /// </summary>
        protected void SetFlag(EntityFlags flags, bool value)
        {
            Flags = value ? Flags | flags : Flags & ~flags;
        }

        /// <summary>
        /// True when any of the given bits is set, not only when all of them are.
        /// </summary>
        protected bool TestFlag(EntityFlags flags)
        {
            return (Flags & flags) != 0;
        }

        /// <summary>
        /// Builds an entity outside any world: Initialize, then uid, prefab, adornments, transform
        /// and scale. Position is assigned while World is null, so no block update or event fires.
        /// A given spawn-chain module is attached as is; otherwise a prototype with a parent link
        /// gets a new one, copying the link's duration only when positive. A null name keeps the
        /// prototype name.
        /// </summary>
        public static Entity Create(EntityPrototype proto, Vector3 position, UnityEngine.Quaternion orientation, PrefabReference prefab, PrefabAdornments adornments = default(PrefabAdornments), SpawnChainBehaviorModule scdata = null, string name = null, float scale = 1f, Yuid uid = default(Yuid))
        {
            var entity = proto.New();
            entity.Initialize(proto);
            entity.Uid = uid;
            entity.Prefab = prefab;
            entity.Adornments = adornments;
            entity.Position = position;
            entity.Orientation = orientation;
            entity.UniformScale = scale;

            if (scdata != null)
            {
                entity.AddModuleUnchecked(scdata);
            }
            else if (proto.ParentLink != null)
            {
                var spawnChain = new SpawnChainBehaviorModule
                {
                    Link = proto.ParentLink,
                    VisualIndex = 0
                };
                if (spawnChain.Link.Duration > 0f)
                    spawnChain.Duration = spawnChain.Link.Duration;
                entity.AddModuleUnchecked(spawnChain);
            }

            if (name != null)
                entity.m_Name = name;

            return entity;
        }

        /// <summary>
        /// Stores a uint in a float property slot through Blob32: SetUintProperty writes the u32
        /// field and stores f32, and GetUintProperty does the reverse.
        /// </summary>
        protected uint GetUintProperty(int index)
        {
            var blob = default(Blob32);
            blob.f32 = _properties[index];
            return blob.u32;
        }

        protected void SetUintProperty(int index, uint value)
        {
            var blob = default(Blob32);
            blob.u32 = value;
            SetProperty(index, blob.f32);
        }

        #endregion

        string IEditorObject.NameTr
        {
            get { return NameTr; }
        }

        uint IEditorObject.Uid
        {
            get { return Uid.Value; }
        }

        EditorObjectType IEditorObject.Type
        {
            get { return EditorObjectType.Entity; }
        }

        void IEditorObject.Delete()
        {
            g.DestroyEntity(this, true);
        }

        /// <summary>
        /// Reads the layer from the GameObject, so GO must be assigned.
        /// </summary>
        int[] IEditorObject.GetLayers()
        {
            return new int[1] { GO.layer };
        }

        void IEditorObject.SetLayers(int layer)
        {
            GO.layer = layer;
        }

        void IEditorObject.SetLayers(int[] layers)
        {
            // Only the first layer in the array is used.
            GO.layer = layers[0];
        }

        /// <summary>
        /// Writes the field directly, bypassing block updates and events, unlike
        /// SetInitOrientation, which uses the EulerAngles setter.
        /// </summary>
        void IEditorObject.SetInitPosition(Vector3 initPosition)
        {
            _position = initPosition;
        }

        void IEditorObject.SetInitOrientation(Vector3 initOrientation)
        {
            EulerAngles = initOrientation;
        }
        
        Vector3 IEditorObject.EOrientation
        {
            get { return EulerAngles; }
            // Editor changes go through Orientate and Relocate, so they propagate to the Transform
            // and fire relocation updates.
            set { Orientate(value); }
        }
        Vector3 IEditorObject.EPosition
        {
            get { return Position; }
            set { Relocate(value); }
        }
        /// <summary>
        /// For stored entities the rotation is local to the container: the getter composes the
        /// container's orientation with the local one, and the setter removes it with the inverse.
        /// </summary>
        public Vector3 EGlobalOrientation
        {
            get
            {
                if (_storage == null)
                    return ((IEditorObject)this).EOrientation;

                return (_storage.Orientation * UnityEngine.Quaternion.Euler(((IEditorObject)this).EOrientation)).eulerAngles;
            }
            set
            {
                if (_storage == null)
                {
                    ((IEditorObject)this).EOrientation = value;
                }
                else
                {
                    ((IEditorObject)this).EOrientation = (UnityEngine.Quaternion.Inverse(_storage.Orientation) * UnityEngine.Quaternion.Euler(value)).eulerAngles;
                }
            }
        }
        /// <summary>
        /// Converts between container-local grid coordinates and world coordinates using the
        /// container's position and orientation; free entities use Position as is.
        /// </summary>
        public Vector3 EGlobalPosition
        {
            get
            {
                Vector3 index = ((IEditorObject)this).EPosition;
                if (_storage == null)
                {
                    return index;
                }

                return GridUtil.ToWorldGrid(index, _storage.Position, _storage.Orientation);
            }
            set
            {
                if (_storage == null)
                {
                    ((IEditorObject)this).EPosition = value;
                }
                else
                {
                    ((IEditorObject)this).EPosition = GridUtil.ToLocalGrid(value, _storage.Position, _storage.Orientation);
                }
            }
        }
        void IEditorObject.OpenEditWindow()
        {
            ylands.gui.YGUIGameLogicObjPanelsManager.ShowPanel(this, false);
        }

        void IEditorObject.GetAlignementParameters(EditorObjectPlacerUtil placerUtil, out bool alignToTerrain, out float alignmentClamp)
        {
            placerUtil.GetAlignementParameters(Prototype, out alignToTerrain, out alignmentClamp);
        }

        bool IEditorObject.IsScalable(Axis axis)
        {
            return false;
        }

        void IEditorObject.PivotRotateAround(Vector3 point, Vector3 rotationAxis, float deltaAngle)
        {
            Transform.RotateAround(point, rotationAxis, deltaAngle);
        }

        IEditorObject IEditorObject.PivotObject
        {
            get { return this; }
        }

        Transform IEditorObject.PivotTransform
        {
            get { return Transform; }
        }
        /// <summary>
        /// Reads and writes the Transform directly: world values for a free entity, local values
        /// inside a storage.
        /// </summary>
        Vector3 IEditorObject.PivotLocalPosition
        {
            get
            {
                var result = (this.Storage == null) ? Transform.position : Transform.localPosition;
                return result;
            }
            set
            {
                if (this.Storage == null)
                {
                    Transform.position = value;
                }
                else
                {
                    Transform.localPosition = value;
                }
            }
        }
        Vector3 IEditorObject.PivotLocalEulerAngles
        {
            get
            {
                var result = (this.Storage == null) ? Transform.eulerAngles : Transform.localEulerAngles;
                return result;
            }
            set
            {
                if (this.Storage == null)
                {
                    Transform.eulerAngles = value;
                }
                else
                {
                    Transform.localEulerAngles = value;
                }
            }
        }
        Vector3 IEditorObject.PivotPosition
        {
            get
            {
                var result = Transform.position;
                return result;
            }
            set
            {
                Transform.position = value;
            }
        }
        Vector3 IEditorObject.PivotEulerAngles
        {
            get
            {
                var result = Transform.eulerAngles;
                return result;
            }
            set
            {
                Transform.eulerAngles = value;
            }
        }
        bool IEditorObject.EEnabled
        {
            get { return true; }
            set { }
        }
        string IEditorObject.EName
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }
        UnityEngine.Bounds IEditorObject.GetVisualbounds()
        {
            var goBounds = GameObjectUtil.GetVisualBounds(GO);
            return goBounds;
        }
        float IEditorObject.GetDimension(Axis axis)
        {
            return 0f;
        }
        void IEditorObject.SetDimension(Axis axis, float value)
        {

        }

        /// <summary>
        /// Pushes editor results out: the Transform gets the global position and orientation, and
        /// each module gets OnEditingFinished then OnGoAttached. Lock and key ids are reported to
        /// the world, and an energy switch's network is resettled and simulated.
        /// </summary>
        void IEditorObject.EmitChange()
        {
            if (Transform != null)
            {
                IEditorObject @this = this;
                Transform.position = @this.EGlobalPosition;
                Transform.eulerAngles = @this.EGlobalOrientation;
            }
            for (int i = 0; i < _moduleCount; i++)
            {
                if (_modules[i].Module != null)
                {
                    _modules[i].Module.OnEditingFinished();
                    _modules[i].Module.OnGoAttached();
                }
            }

            var lock_ = this.GetModule<LockModule>();
            if (lock_ != null)
            {
                World._UpdateLockId((int)lock_.Key);
            }
            
            var key = this.GetModule<KeyModule>();
            if (key != null)
            {
                World._UpdateLockId((int)key.Lock);
            }

            var energyswitch = this.GetModule<Enn_EnergySwitch>();
            if (energyswitch != null)
            {
                World._energySimulation.SettleFlowLater(energyswitch.Network);
                World._energySimulation.Simulate(new EnergyNetworkFlowContext(null, true));
            }
        }

        /// <summary>
        /// Writes only the body from SerializeToBinaryImpl, with no prototype id or length prefix,
        /// using the default current-version write context.
        /// </summary>
        byte[] IEditorObject.StoreContentOfObject()
        {
            BinarySerializer bu = new BinarySerializer();
            SerializeToBinaryImpl(bu, ObjectWriteContext.CurrentVersionDefault);
            return bu.Bytes;
        }

        /// <summary>
        /// Restores a body produced by StoreContentOfObject. It reinitializes from the same
        /// prototype while staying in the world, then runs the current format's deserializer
        /// directly because no length prefix was stored, and finally lets modules restore their
        /// world-side state.
        /// </summary>
        void IEditorObject.RestoreContentOfObject(byte[] data)
        {
            var bu = new BinaryDeserializer(data, 0);

            // reset prototype
            Initialize(Prototype, beingAlreadyInWorldIsOk: true);

            var context = new ObjectReadContext(ObjectSerializationFlags.None, g.World, -1, -1, null)
            {
                SpoolMessages = false,
            };

            var deserializer = GetDeserializers().Deserializers[BinaryFormatVersion];
            deserializer.Invoke(this, bu, context);

            for (int i = 0; i < _moduleCount; i++)
            {
                _modules[i].Module.RestoreContentOfObject(g.World);
            }
        }
        /// <summary>
        /// Sets World and Storage without registration, block placement or events.
        /// </summary>
        internal void _RestoreWorldAndStorage(WorldData worldData, Entity storage)
        {
            World = worldData;
            Storage = storage;
        }

        /// <summary>
        /// Copies through a full SerializeToBinary and Deserialize round trip with the world's
        /// clone contexts; the copy comes back outside any world.
        /// </summary>
        IEditorObject IEditorObject.Clone()
        {
            var bs = new BinarySerializer();
            SerializeToBinary(bs, g.World.CloneSubobjectsWriteContext);

            var bd = new BinaryDeserializer(bs.Bytes, 0);
            return Deserialize(bd, g.World.CloneSubobjectsReadContext);
        }

        void IEditorObject.AddRelationsToList(List<EditorObjectRelation> relations)
        {
        }

        /// <summary>
        /// Reports only the main collider of the attached script, so Script must be set.
        /// </summary>
        void IEditorObject.CollectActiveColliders(List<UnityEngine.Collider> outColliders)
        {
            outColliders.Add(this.Script.Collider);
        }

        IEnumerable<Entity> IEditorObject.Entities()
        {
            yield return this;
        }

        bool IEditorObject.AllowUsingWhenAskew
        {
            get
            {
                return Prototype.CanBeUsedWhenPlacedAskew;
            }
        }
    }
}
