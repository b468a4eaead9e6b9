/*
 * Registers the network object metas with Bolt's factory when the environment loads, offers scene
 * name and index lookups, fixes the prefab ids, and defines the command input and result data
 * types with their metas. Each data class passes its meta's static Instance to the base
 * constructor. Reading Instance runs the meta's static constructor, which calls InitMeta to set
 * the type id, the storage and property counts, the property settings and an object pool. Through
 * Bolt.IFactory the meta hands out pooled objects in Create and takes them back in Return.
 * PlayerCommandResult's accessors read and write fixed slots of a shared Storage and flag a
 * property only when its value actually changes.
 */
using Bolt;
using UnityEngine;

namespace BoltInternal
{
    // NOTE: READ HERE - Bolt User Design file
    //
    // This is where you define what game objects or data types you 
    // want Bolt to synchronize over the network.

    public static class BoltScenes_Internal
    {
        /// <summary>
        /// Looks the name up directly in BoltScenes.nameLookup with no fallback, so the name must
        /// already be a key there.
        /// </summary>
        public static int GetSceneIndex(string name)
        {
            return BoltScenes.nameLookup[name];
        }

        /// <summary>
        /// Does the reverse of GetSceneIndex by reading BoltScenes.indexLookup, and the index must
        /// already be a key there.
        /// </summary>
        public static string GetSceneName(int index)
        {
            return BoltScenes.indexLookup[index];
        }
    }
    
    public static class BoltNetworkInternal_User
    {
        // This code gets executed when the Bolt Environment is loaded.
        // You need to setup types created by custom factories here.
        public static void EnvironmentSetup()
        {
            // Reading each _Meta.Instance first runs that meta's static constructor, so Register
            // always receives a meta whose InitMeta has already run. Thirteen metas are registered
            // here.
            Bolt.Factory.Register(PlayerCommand_Meta.Instance);
            Bolt.Factory.Register(EmptyPlayerCommand_Meta.Instance);
            Bolt.Factory.Register(MountCommand_Meta.Instance);
            Bolt.Factory.Register(VehicleCommand_Meta.Instance);
            Bolt.Factory.Register(BoltGenericGlobalEvent_Meta.Instance);
            Bolt.Factory.Register(BoltGenericUnitScopedEvent_Meta.Instance);
            Bolt.Factory.Register(PlayerState_Meta.Instance);
            Bolt.Factory.Register(AnimalState_Meta.Instance);
            Bolt.Factory.Register(EntityState_Meta.Instance);
            Bolt.Factory.Register(SeagullState_Meta.Instance);
            Bolt.Factory.Register(HorseState_Meta.Instance);
            Bolt.Factory.Register(VehicleState_Meta.Instance);
            Bolt.Factory.Register(UnitState_Meta.Instance);
        }

        public static void EnvironmentReset()
        {
        }
    }
}

/// <summary>
/// Prefab ids are numbered 1 to 77 in declaration order with no gaps. Each field is readonly, so
/// callers compare against these values and cannot reassign them, and renumbering a field changes
/// which prefab every user of that field refers to.
/// </summary>
public static class BoltPrefabs
{
    public static readonly Bolt.PrefabId Actor_Unisex                   = new Bolt.PrefabId(1);
    public static readonly Bolt.PrefabId Animal_AlphaBearTainted1       = new Bolt.PrefabId(2);
    public static readonly Bolt.PrefabId Animal_AlphaBearTainted2       = new Bolt.PrefabId(3);
    public static readonly Bolt.PrefabId Animal_AlphaWolfTainted1       = new Bolt.PrefabId(4);
    public static readonly Bolt.PrefabId Animal_AlphaWolfTainted2       = new Bolt.PrefabId(5);
    public static readonly Bolt.PrefabId Animal_BearBlack               = new Bolt.PrefabId(6);
    public static readonly Bolt.PrefabId Animal_BearBrown               = new Bolt.PrefabId(7);
    public static readonly Bolt.PrefabId Animal_BearPolar               = new Bolt.PrefabId(8);
    public static readonly Bolt.PrefabId Animal_BearTainted1            = new Bolt.PrefabId(9);
    public static readonly Bolt.PrefabId Animal_BearTainted2            = new Bolt.PrefabId(10);
    public static readonly Bolt.PrefabId Animal_BearTainted3            = new Bolt.PrefabId(11);
    public static readonly Bolt.PrefabId Animal_Crab1                   = new Bolt.PrefabId(12);
    public static readonly Bolt.PrefabId Animal_Crab2                   = new Bolt.PrefabId(13);
    public static readonly Bolt.PrefabId Animal_Crab3                   = new Bolt.PrefabId(14);
    public static readonly Bolt.PrefabId Animal_Crab4                   = new Bolt.PrefabId(15);
    public static readonly Bolt.PrefabId Animal_Crab5                   = new Bolt.PrefabId(16);
    public static readonly Bolt.PrefabId Animal_Dog                     = new Bolt.PrefabId(17);
    public static readonly Bolt.PrefabId Animal_Goat                    = new Bolt.PrefabId(18);
    public static readonly Bolt.PrefabId Animal_Goat2                   = new Bolt.PrefabId(19);
    public static readonly Bolt.PrefabId Animal_Goat3                   = new Bolt.PrefabId(20);
    public static readonly Bolt.PrefabId Animal_Goat4                   = new Bolt.PrefabId(21);
    public static readonly Bolt.PrefabId Animal_Goat5                   = new Bolt.PrefabId(22);
    public static readonly Bolt.PrefabId Animal_Horse                   = new Bolt.PrefabId(23);
    public static readonly Bolt.PrefabId Animal_Horse2                  = new Bolt.PrefabId(24);
    public static readonly Bolt.PrefabId Animal_Horse3                  = new Bolt.PrefabId(25);
    public static readonly Bolt.PrefabId Animal_Horse4                  = new Bolt.PrefabId(26);
    public static readonly Bolt.PrefabId Animal_Horse5                  = new Bolt.PrefabId(27);
    public static readonly Bolt.PrefabId Animal_Horse6                  = new Bolt.PrefabId(28);
    public static readonly Bolt.PrefabId Animal_Horse7                  = new Bolt.PrefabId(29);
    public static readonly Bolt.PrefabId Animal_Hyena                   = new Bolt.PrefabId(30);
    public static readonly Bolt.PrefabId Animal_HyenaMutant1            = new Bolt.PrefabId(31);
    public static readonly Bolt.PrefabId Animal_HyenaMutant2            = new Bolt.PrefabId(32);
    public static readonly Bolt.PrefabId Animal_HyenaMutant3            = new Bolt.PrefabId(33);
    public static readonly Bolt.PrefabId Animal_HyenaMutantAlpha1       = new Bolt.PrefabId(34);
    public static readonly Bolt.PrefabId Animal_HyenaMutantAlpha2       = new Bolt.PrefabId(35);
    public static readonly Bolt.PrefabId Animal_Jaguar                  = new Bolt.PrefabId(36);
    public static readonly Bolt.PrefabId Animal_Leopard                 = new Bolt.PrefabId(37);
    public static readonly Bolt.PrefabId Animal_LeopardTainted1         = new Bolt.PrefabId(38);
    public static readonly Bolt.PrefabId Animal_LeopardTainted2         = new Bolt.PrefabId(39);
    public static readonly Bolt.PrefabId Animal_LeopardTainted3         = new Bolt.PrefabId(40);
    public static readonly Bolt.PrefabId Animal_LeopardTaintedAlpha1    = new Bolt.PrefabId(41);
    public static readonly Bolt.PrefabId Animal_LeopardTaintedAlpha2    = new Bolt.PrefabId(42);
    public static readonly Bolt.PrefabId Animal_Ostrich                 = new Bolt.PrefabId(43);
    public static readonly Bolt.PrefabId Animal_Penguin                 = new Bolt.PrefabId(44);
    public static readonly Bolt.PrefabId Animal_Penguin2                = new Bolt.PrefabId(45);
    public static readonly Bolt.PrefabId Animal_Penguin3                = new Bolt.PrefabId(46);
    public static readonly Bolt.PrefabId Animal_PenguinTainted1         = new Bolt.PrefabId(47);
    public static readonly Bolt.PrefabId Animal_PenguinTainted2         = new Bolt.PrefabId(48);
    public static readonly Bolt.PrefabId Animal_Puma                    = new Bolt.PrefabId(49);
    public static readonly Bolt.PrefabId Animal_Rabbit                  = new Bolt.PrefabId(50);
    public static readonly Bolt.PrefabId Animal_Rabbit2                 = new Bolt.PrefabId(51);
    public static readonly Bolt.PrefabId Animal_Rabbit3                 = new Bolt.PrefabId(52);
    public static readonly Bolt.PrefabId Animal_Rabbit4                 = new Bolt.PrefabId(53);
    public static readonly Bolt.PrefabId Animal_Seagull                 = new Bolt.PrefabId(54);
    public static readonly Bolt.PrefabId Animal_SeagullMenu             = new Bolt.PrefabId(55);
    public static readonly Bolt.PrefabId Animal_Shark                   = new Bolt.PrefabId(56);
    public static readonly Bolt.PrefabId Animal_Vulture                 = new Bolt.PrefabId(57);
    public static readonly Bolt.PrefabId Animal_WildBoar                = new Bolt.PrefabId(58);
    public static readonly Bolt.PrefabId Animal_WildBoar2               = new Bolt.PrefabId(59);
    public static readonly Bolt.PrefabId Animal_WildBoar3               = new Bolt.PrefabId(60);
    public static readonly Bolt.PrefabId Animal_Wolf                    = new Bolt.PrefabId(61);
    public static readonly Bolt.PrefabId Animal_WolfArctic              = new Bolt.PrefabId(62);
    public static readonly Bolt.PrefabId Animal_WolfTainted1            = new Bolt.PrefabId(63);
    public static readonly Bolt.PrefabId Animal_WolfTainted2            = new Bolt.PrefabId(64);
    public static readonly Bolt.PrefabId Animal_WolfTainted3            = new Bolt.PrefabId(65);
    public static readonly Bolt.PrefabId WindManager                    = new Bolt.PrefabId(66);
    public static readonly Bolt.PrefabId Monster_Mummy                  = new Bolt.PrefabId(67);
    public static readonly Bolt.PrefabId Monster_Unicorn                = new Bolt.PrefabId(68);
    public static readonly Bolt.PrefabId Boat_L                         = new Bolt.PrefabId(69);
    public static readonly Bolt.PrefabId Boat_M                         = new Bolt.PrefabId(70);
    public static readonly Bolt.PrefabId Raft_bamboo                    = new Bolt.PrefabId(71);
    public static readonly Bolt.PrefabId Raft_wooden                    = new Bolt.PrefabId(72);
    public static readonly Bolt.PrefabId Ship_placeholder               = new Bolt.PrefabId(73);
    public static readonly Bolt.PrefabId Boat_L_Hull                    = new Bolt.PrefabId(74);
    public static readonly Bolt.PrefabId Boat_L_Hull_Ruined             = new Bolt.PrefabId(75);
    public static readonly Bolt.PrefabId Boat_XL_Hull                   = new Bolt.PrefabId(76);
    public static readonly Bolt.PrefabId Boat_XL_Hull_Ruined            = new Bolt.PrefabId(77);
}

/// <summary>
/// A command input with no networked properties that carries only the layout of
/// PlayerCommandInput_Meta, whose InitMeta sets zero storage slots and zero properties.
/// </summary>
internal class PlayerCommandInput : Bolt.NetworkCommand_Data, IPlayerCommandInput, Bolt.INetworkCommandData
{
    public PlayerCommandInput() : base(PlayerCommandInput_Meta.Instance)
    {
    }
}

/// <summary>
/// Describes PlayerCommandInput to Bolt and supplies its instances from a pool through
/// Bolt.IFactory.
/// </summary>
internal class PlayerCommandInput_Meta : Bolt.NetworkObj_Meta, Bolt.IFactory
{
    /// <summary>
    /// Set once by the static constructor, and every PlayerCommandInput is built against this
    /// instance.
    /// </summary>
    internal static PlayerCommandInput_Meta Instance;

    /// <summary>
    /// Created at the end of InitMeta, so Create and Return depend on the static constructor having
    /// finished.
    /// </summary>
    internal Bolt.ObjectPool<PlayerCommandInput> _pool;

    /// <summary>
    /// Runs before the first use of Instance, so InitMeta has already run by the time a
    /// PlayerCommandInput constructor or EnvironmentSetup reads it.
    /// </summary>
    static PlayerCommandInput_Meta()
    {
        Instance = new PlayerCommandInput_Meta();
        Instance.InitMeta();
    }

    public PlayerCommandInput_Meta()
    {
    }

    /// <summary>
    /// Exposes the TypeId assigned in InitMeta, which is 14 for this type.
    /// </summary>
    Bolt.TypeId Bolt.IFactory.TypeId
    {
        get { return TypeId; }
    }

    /// <summary>
    /// A new UniqueId is built from the same sixteen fixed bytes on every read, so the key stays
    /// the same between calls.
    /// </summary>
    Bolt.UniqueId Bolt.IFactory.TypeKey
    {
        get { return new Bolt.UniqueId(109, 148, 197, 226, 77, 224, 211, 66, 175, 150, 218, 127, 61, 220, 135, 181); }
    }

    /// <summary>
    /// Reports the interface type, not the concrete class, as the type this factory stands for.
    /// </summary>
    System.Type Bolt.IFactory.TypeObject
    {
        get { return typeof(IPlayerCommandInput); }
    }

    /// <summary>
    /// Nothing needs setting up per object, because this type has no properties and no nested
    /// objects.
    /// </summary>
    internal override void InitObject(Bolt.NetworkObj obj, Bolt.NetworkObj_Meta.Offsets offsets)
    {
    }

    /// <summary>
    /// Sets type id 14, with CountObjects 1 for the object itself while storage and properties stay
    /// empty. These values are assigned before base.InitMeta is called, and the pool is created
    /// after it.
    /// </summary>
    internal override void InitMeta()
    {
        TypeId = new Bolt.TypeId(14);
        CountStorage = 0;
        CountObjects = 1;
        CountProperties = 0;
        Properties = new Bolt.NetworkPropertyInfo[0];
        base.InitMeta();
        _pool = new Bolt.ObjectPool<PlayerCommandInput>();
    }

    /// <summary>
    /// Hands out an instance from _pool instead of constructing one directly.
    /// </summary>
    object Bolt.IFactory.Create()
    {
        return _pool.Get();
    }

    void Bolt.IFactory.Return(object objToReturn)
    {
        // Because of the as cast, the pool receives null when the argument is not a
        // PlayerCommandInput.
        _pool.Return(objToReturn as PlayerCommandInput);
    }
}

/// <summary>
/// Holds the result of a player command as six values in Storage, at slots OffsetStorage + 0
/// through + 5, with matching property indexes at OffsetProperties + the same numbers. These slot
/// numbers must match the Settings_Offsets calls in PlayerCommandResult_Meta.InitMeta.
/// </summary>
internal class PlayerCommandResult : Bolt.NetworkCommand_Data, IPlayerCommandResult, Bolt.INetworkCommandData
{
    public PlayerCommandResult() : base(PlayerCommandResult_Meta.Instance)
    {
    }

    /// <summary>
    /// Position is stored without clamping, unlike every other property of this class.
    /// </summary>
    public UnityEngine.Vector3 Position
    {
        get { return Storage.Values[OffsetStorage + 0].Vector3; }
        set
        {
            UnityEngine.Vector3 old = Storage.Values[OffsetStorage + 0].Vector3;
            Storage.Values[OffsetStorage + 0].Vector3 = value;

            // PropertyChanged is raised only when NetworkValue.Diff reports a difference, so
            // writing back the same value does not mark the property as changed.
            if (Bolt.NetworkValue.Diff(old, value))
            {
                Storage.PropertyChanged(OffsetProperties + 0);
            }
        }
    }

    public UnityEngine.Vector3 Velocity
    {
        get { return Storage.Values[OffsetStorage + 1].Vector3; }
        set
        {
            // Each component is limited to -100..100 before it is stored, so (150, -20, -300) is
            // stored as (100, -20, -100). The change check then compares the clamped value.
            value.x = UnityEngine.Mathf.Clamp(value.x, -100f, 100f);
            value.y = UnityEngine.Mathf.Clamp(value.y, -100f, 100f);
            value.z = UnityEngine.Mathf.Clamp(value.z, -100f, 100f);

            UnityEngine.Vector3 old = Storage.Values[OffsetStorage + 1].Vector3;
            Storage.Values[OffsetStorage + 1].Vector3 = value;

            if (Bolt.NetworkValue.Diff(old, value))
            {
                Storage.PropertyChanged(OffsetProperties + 1);
            }
        }
    }

    public float SwimHeight
    {
        get { return Storage.Values[OffsetStorage + 2].Float0; }
        set
        {
            // Clamped to -255..0, so any positive height is stored as 0 and -300 is stored as
            // -255.
            value = UnityEngine.Mathf.Clamp(value, -255, 0f);
            float old = Storage.Values[OffsetStorage + 2].Float0;
            Storage.Values[OffsetStorage + 2].Float0 = value;

            if (Bolt.NetworkValue.Diff(old, value))
            {
                Storage.PropertyChanged(OffsetProperties + 2);
            }
        }
    }

    public UnityEngine.Vector3 Euler
    {
        get { return Storage.Values[OffsetStorage + 3].Vector3; }
        set
        {
            // Angles are clamped, not wrapped, so -10 is stored as 0 rather than 350 and 400 is
            // stored as 360.
            value.x = UnityEngine.Mathf.Clamp(value.x, 0f, 360f);
            value.y = UnityEngine.Mathf.Clamp(value.y, 0.0f, 360f);
            value.z = UnityEngine.Mathf.Clamp(value.z, 0, 360f);

            UnityEngine.Vector3 old = Storage.Values[OffsetStorage + 3].Vector3;
            Storage.Values[OffsetStorage + 3].Vector3 = value;

            if (Bolt.NetworkValue.Diff(old, value))
            {
                Storage.PropertyChanged(OffsetProperties + 3);
            }
        }
    }

    public int ParentTransformId
    {
        get { return Storage.Values[OffsetStorage + 4].Int0; }
        set
        {
            // Limited to 0..65535, the range of an unsigned 16-bit number, so -1 becomes 0 and
            // 70000 becomes 65535.
            value = UnityEngine.Mathf.Clamp(value, 0, 65535);
            int old = Storage.Values[OffsetStorage + 4].Int0;
            Storage.Values[OffsetStorage + 4].Int0 = value;

            if (Bolt.NetworkValue.Diff(old, value))
            {
                Storage.PropertyChanged(OffsetProperties + 4);
            }
        }
    }

    public int MotionType
    {
        get { return Storage.Values[OffsetStorage + 5].Int0; }
        set
        {
            // Limited to 0..8, so 12 is stored as 8 and -3 as 0, and the resulting range needs at
            // most four bits.
            value = UnityEngine.Mathf.Clamp(value, 0, 8);
            int old = Storage.Values[OffsetStorage + 5].Int0;
            Storage.Values[OffsetStorage + 5].Int0 = value;

            if (Bolt.NetworkValue.Diff(old, value))
            {
                Storage.PropertyChanged(OffsetProperties + 5);
            }
        }
    }
}

/// <summary>
/// Describes the six properties of PlayerCommandResult to Bolt and pools its instances.
/// </summary>
internal class PlayerCommandResult_Meta : Bolt.NetworkObj_Meta, Bolt.IFactory
{
    internal static PlayerCommandResult_Meta Instance;

    internal Bolt.ObjectPool<PlayerCommandResult> _pool;

    static PlayerCommandResult_Meta()
    {
        // Builds the single meta and runs InitMeta before any PlayerCommandResult constructor can
        // read Instance.
        Instance = new PlayerCommandResult_Meta();
        Instance.InitMeta();
    }

    public PlayerCommandResult_Meta()
    {
    }

    Bolt.TypeId Bolt.IFactory.TypeId
    {
        get { return TypeId; }
    }

    Bolt.UniqueId Bolt.IFactory.TypeKey
    {
        get { return new Bolt.UniqueId(53, 162, 81, 193, 158, 191, 228, 67, 130, 46, 127, 32, 172, 204, 66, 32); }
    }

    System.Type Bolt.IFactory.TypeObject
    {
        get { return typeof(IPlayerCommandResult); }
    }

    internal override void InitObject(Bolt.NetworkObj obj, Bolt.NetworkObj_Meta.Offsets offsets)
    {
    }

    internal override void InitMeta()
    {
        // Sets type id 15 with six storage slots and six properties. Each property object gets
        // this meta as PropertyMeta, its name, its storage and property offsets and its
        // compression, plus interpolation for floats and vectors, and is then added at the same
        // index. base.InitMeta is called only after the last AddProperty.
        TypeId = new Bolt.TypeId(15);
        CountStorage = 6;
        CountObjects = 1;
        CountProperties = 6;
        Properties = new Bolt.NetworkPropertyInfo[6];
        Bolt.NetworkProperty_Vector scg0 = new Bolt.NetworkProperty_Vector();
        scg0.PropertyMeta = this;
        scg0.Settings_Property("Position", 1, -1073741824);
        scg0.Settings_Offsets(0, 0);
        // Position uses default float compression on all three axes, while Velocity, SwimHeight
        // and Euler pass explicit settings.
        scg0.Settings_Vector(Bolt.PropertyFloatCompressionSettings.Create(), Bolt.PropertyFloatCompressionSettings.Create(), Bolt.PropertyFloatCompressionSettings.Create(), false);
        scg0.Settings_Interpolation(0f, true);
        AddProperty(0, 0, scg0, -1);
        Bolt.NetworkProperty_Vector scg1 = new Bolt.NetworkProperty_Vector();
        scg1.PropertyMeta = this;
        scg1.Settings_Property("Velocity", 1, -1073741824);
        // The offsets 1, 1 match the Velocity accessor, which reads Storage slot OffsetStorage + 1
        // and flags property OffsetProperties + 1.
        scg1.Settings_Offsets(1, 1);
        scg1.Settings_Vector(Bolt.PropertyFloatCompressionSettings.Create(16, 100f, 200f, 0.005f), Bolt.PropertyFloatCompressionSettings.Create(16, 100f, 200f, 0.005f), Bolt.PropertyFloatCompressionSettings.Create(16, 100f, 200f, 0.005f), false);
        scg1.Settings_Interpolation(0f, true);
        AddProperty(1, 0, scg1, -1);
        Bolt.NetworkProperty_Float scg2 = new Bolt.NetworkProperty_Float();
        scg2.PropertyMeta = this;
        scg2.Settings_Property("SwimHeight", 1, -1073741824);
        scg2.Settings_Offsets(2, 2);
        scg2.Settings_Float(Bolt.PropertyFloatCompressionSettings.Create(16, 255f, 250f, 0.004f));
        scg2.Settings_Interpolation(0f, true);
        AddProperty(2, 0, scg2, -1);
        Bolt.NetworkProperty_Vector scg3 = new Bolt.NetworkProperty_Vector();
        scg3.PropertyMeta = this;
        scg3.Settings_Property("Euler", 1, -1073741824);
        scg3.Settings_Offsets(3, 3);
        scg3.Settings_Vector(Bolt.PropertyFloatCompressionSettings.Create(16, 0, 181.8182f, .0055f), Bolt.PropertyFloatCompressionSettings.Create(16, 0, 181.8182f, .0055f), Bolt.PropertyFloatCompressionSettings.Create(16, 0, 181.8182f, .0055f), false);
        scg3.Settings_Interpolation(0f, true);
        AddProperty(3, 0, scg3, -1);
        Bolt.NetworkProperty_Integer scg4 = new Bolt.NetworkProperty_Integer();
        scg4.PropertyMeta = this;
        scg4.Settings_Property("ParentTransformId", 1, -1073741824);
        scg4.Settings_Offsets(4, 4);
        // ParentTransformId and MotionType use integer compression and get no interpolation
        // settings, unlike the float and vector properties above.
        scg4.Settings_Integer(Bolt.PropertyIntCompressionSettings.Create(16, 0));
        AddProperty(4, 0, scg4, -1);
        Bolt.NetworkProperty_Integer scg5 = new Bolt.NetworkProperty_Integer();
        scg5.PropertyMeta = this;
        scg5.Settings_Property("MotionType", 1, -1073741824);
        scg5.Settings_Offsets(5, 5);
        scg5.Settings_Integer(Bolt.PropertyIntCompressionSettings.Create(4, 0));
        AddProperty(5, 0, scg5, -1);
        base.InitMeta();
        _pool = new Bolt.ObjectPool<PlayerCommandResult>();
    }

    object Bolt.IFactory.Create()
    {
        return _pool.Get();
    }

    void Bolt.IFactory.Return(object objToReturn)
    {
        // Because of the as cast, an object of the wrong type reaches the pool as null.
        _pool.Return(objToReturn as PlayerCommandResult);
    }
}

/// <summary>
/// Like PlayerCommandInput, this is a command input with no properties, bound to
/// EmptyPlayerCommandInput_Meta.
/// </summary>
internal class EmptyPlayerCommandInput : Bolt.NetworkCommand_Data, IEmptyPlayerCommandInput, Bolt.INetworkCommandData
{
    public EmptyPlayerCommandInput() : base(EmptyPlayerCommandInput_Meta.Instance)
    {
    }
}

internal class EmptyPlayerCommandInput_Meta : Bolt.NetworkObj_Meta, Bolt.IFactory
{
    internal static EmptyPlayerCommandInput_Meta Instance;

    internal Bolt.ObjectPool<EmptyPlayerCommandInput> _pool;

    static EmptyPlayerCommandInput_Meta()
    {
        Instance = new EmptyPlayerCommandInput_Meta();
        Instance.InitMeta();
    }

    public EmptyPlayerCommandInput_Meta()
    {
    }

    Bolt.TypeId Bolt.IFactory.TypeId
    {
        get { return TypeId; }
    }

    Bolt.UniqueId Bolt.IFactory.TypeKey
    {
        get { return new Bolt.UniqueId(201, 120, 39, 143, 148, 175, 191, 75, 154, 18, 89, 46, 237, 152, 7, 0); }
    }

    System.Type Bolt.IFactory.TypeObject
    {
        get { return typeof(IEmptyPlayerCommandInput); }
    }

    internal override void InitObject(Bolt.NetworkObj obj, Bolt.NetworkObj_Meta.Offsets offsets)
    {
    }

    internal override void InitMeta()
    {
        // Sets type id 16 and otherwise the same empty layout as PlayerCommandInput_Meta: no
        // storage, no properties and one object.
        TypeId = new Bolt.TypeId(16);
        CountStorage = 0;
        CountObjects = 1;
        CountProperties = 0;
        Properties = new Bolt.NetworkPropertyInfo[0];
        base.InitMeta();
        _pool = new Bolt.ObjectPool<EmptyPlayerCommandInput>();
    }

    object Bolt.IFactory.Create()
    {
        return _pool.Get();
    }

    void Bolt.IFactory.Return(object objToReturn)
    {
        _pool.Return(objToReturn as EmptyPlayerCommandInput);
    }
}

internal class EmptyPlayerCommandResult : Bolt.NetworkCommand_Data, IEmptyPlayerCommandResult, Bolt.INetworkCommandData
{
    /// <summary>
    /// Binds to EmptyPlayerCommandResult_Meta.Instance through the base constructor and declares no
    /// properties of its own.
    /// </summary>
    public EmptyPlayerCommandResult() : base(EmptyPlayerCommandResult_Meta.Instance)
    {
    }
}
