/*
 * Builds the one shared network layout for player state objects and also acts as their factory. A
 * static constructor creates the single Instance and runs InitMeta. InitMeta fixes the type id and
 * the storage and packet sizes, then registers 57 properties in order, each with an index, a
 * storage slot and animator or compression settings. It then hands the table to the base class and
 * creates the object pool. After that, Create and Return lend and recycle pooled PlayerState
 * objects, while the type id, a fixed 16-byte key and the IPlayerState interface identify this
 * factory.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Bolt;
using UdpKit;

/// <summary>
/// Holds the metadata shared by every PlayerState and implements the factory interfaces that are
/// used to make and recycle those objects.
/// </summary>
internal class PlayerState_Meta : NetworkState_Meta, ISerializerFactory, IFactory
{
    /// <summary>
    /// The single metadata object. It is set once by the static constructor, and by the time any
    /// outside code can read it, it is fully initialized, pool included.
    /// </summary>
    internal static PlayerState_Meta Instance;

    /// <summary>
    /// Runs once, before the class is first used, so InitMeta has finished before any other code
    /// can reach Instance or the factory members.
    /// </summary>
    static PlayerState_Meta() {
        // Instance is assigned before InitMeta runs, so the field is already non-null while
        // properties are set up, and every property's PropertyMeta is this same object.
        PlayerState_Meta.Instance = new PlayerState_Meta();
        // InitMeta has to run before Create or Return, because it is what creates the pool they
        // both use.
        PlayerState_Meta.Instance.InitMeta();
    }

    ///<inheritdoc />
    TypeId IFactory.TypeId {
        get {
            // Forwards the id assigned at the start of InitMeta, which is 7 for this type.
            return TypeId;
        }
    }

    ///<inheritdoc />
    UniqueId IFactory.TypeKey {
        get {
            // Builds a new UniqueId from the same fixed 16 bytes on every read, so each call
            // yields an equal key. Changing any byte changes the key this factory reports.
            return new UniqueId(206, 196, 74, 137, 201, 11, 23, 79, 152, 153, 158, 204, 222, 253, 10, 48);
        }
    }

    ///<inheritdoc />
    Type IFactory.TypeObject {
        get {
            // Reports the interface type rather than the concrete PlayerState class that Create
            // hands out.
            return typeof(IPlayerState);
        }
    }

    ////
    //  Instantiation
    ////

    internal ObjectPool<PlayerState> _pool;

    /// <summary>
    /// Overrides the base hook with an empty body, so no per-object setup for player objects
    /// happens here.
    /// </summary>
    internal override void InitObject(NetworkObj obj, NetworkObj_Meta.Offsets offsets) {
    }

    ///<inheritdoc />
    object IFactory.Create() {
        // Takes an object from the pool created at the end of InitMeta instead of constructing a
        // new one on each call.
        return _pool.Get();
    }

    ///<inheritdoc />
    void IFactory.Return(object objToReturn) {
        // The as-cast yields null for anything that is not a PlayerState, and in that case null is
        // what gets passed to the pool.
        _pool.Return(objToReturn as PlayerState);
    }

    ////
    //  State
    ////

    internal override void InitMeta() {
        // Set first. IFactory.TypeId reads this value back.
        TypeId = new TypeId(7);

        // Storage slots run from 0 to 62. The last property, BeginLand, sits in slot 62, so 63
        // slots are needed. Slots outnumber the 57 properties because Transform and the
        // interpolated floats take more than one slot each.
        CountStorage = 63;
        // One network object covers the whole state, and every AddProperty call below passes
        // object index 0.
        CountObjects = 1;
        // Must match both the array length below and the number of AddProperty calls, whose
        // indices run from 0 to 56 with no gaps.
        CountProperties = 57;

        // Sized to CountProperties, so each index from 0 to 56 has a place.
        Properties = new NetworkPropertyInfo[57];
        // Six bits cover ids 0 to 63, which is enough for the 57 property indices. Adding more
        // than 64 properties would need a larger value here.
        PropertyIdBits = 6;

        // Per-packet limits: at most 512 bits and at most 16 properties in one packet.
        PacketMaxBits = 512;
        PacketMaxProperties = 16;
        // Five bits are enough to write any count from 0 to 16, the property limit set just above.
        PacketMaxPropertiesBits = 5;

        // Compression for the position and rotation used at instantiation, built from
        // PropertyFloatCompressionSettings.Create() called with no arguments for each axis.
        InstantiationPositionCompression = PropertyVectorCompressionSettings.Create(PropertyFloatCompressionSettings.Create(), PropertyFloatCompressionSettings.Create(), PropertyFloatCompressionSettings.Create());
        InstantiationRotationCompression = PropertyQuaternionCompression.Create(PropertyFloatCompressionSettings.Create());
        {
            // Every block below follows the same steps: create the property, point it back at this
            // metadata, name it, give its index and storage slot, set its animator link and any
            // value settings, then register it under that index in object 0.
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            // Every property except BeginLand passes these same second and third values; BeginLand
            // passes the third value negated.
            prop.Settings_Property("Use", 1, 1073741824);
            // The first value is the property index, matching the AddProperty call; the second is
            // the storage slot. The two agree up to Transform, then drift apart as wider
            // properties take extra slots.
            prop.Settings_Offsets(0, 0);
            // MecanimMode.Parameter ties this value to an animator parameter, accessed through
            // animator methods. Most properties here use this mode; AimPitchX, AimYawY and JumpID
            // use Disabled instead.
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            // Object index 0 and a trailing -1 are passed the same way for every property in this
            // table.
            AddProperty(0, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("UseLow", 1, 1073741824);
            prop.Settings_Offsets(1, 1);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(1, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("PickUp", 1, 1073741824);
            prop.Settings_Offsets(2, 2);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(2, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Chop", 1, 1073741824);
            prop.Settings_Offsets(3, 3);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(3, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Eat", 1, 1073741824);
            prop.Settings_Offsets(4, 4);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(4, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("ChopUpperBody", 1, 1073741824);
            prop.Settings_Offsets(5, 5);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(5, 0, prop, -1);
        }

        {
            // A trigger rather than a bool. Interrupt, Jump, HitMe and BeginLand are triggers as
            // well; every other animator-linked property is a bool, float or integer.
            NetworkProperty_Trigger prop = new NetworkProperty_Trigger();
            prop.PropertyMeta = this;

            prop.Settings_Property("Melee", 1, 1073741824);
            prop.Settings_Offsets(6, 6);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(6, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Swim", 1, 1073741824);
            prop.Settings_Offsets(7, 7);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(7, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Dead", 1, 1073741824);
            prop.Settings_Offsets(8, 8);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(8, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("ShootingBow", 1, 1073741824);
            prop.Settings_Offsets(9, 9);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(9, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("DiggingShovel", 1, 1073741824);
            prop.Settings_Offsets(10, 10);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(10, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("SwimDeath", 1, 1073741824);
            prop.Settings_Offsets(11, 11);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(11, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("DigShovel", 1, 1073741824);
            prop.Settings_Offsets(12, 12);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(12, 0, prop, -1);
        }

        {
            NetworkProperty_Trigger prop = new NetworkProperty_Trigger();
            prop.PropertyMeta = this;

            prop.Settings_Property("Interrupt", 1, 1073741824);
            prop.Settings_Offsets(13, 13);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(13, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Fall", 1, 1073741824);
            prop.Settings_Offsets(14, 14);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(14, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Fly", 1, 1073741824);
            prop.Settings_Offsets(15, 15);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(15, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Waving", 1, 1073741824);
            prop.Settings_Offsets(16, 16);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(16, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Threaten", 1, 1073741824);
            prop.Settings_Offsets(17, 17);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(17, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Facepalm", 1, 1073741824);
            prop.Settings_Offsets(18, 18);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(18, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Dance1", 1, 1073741824);
            prop.Settings_Offsets(19, 19);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(19, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Dance2", 1, 1073741824);
            prop.Settings_Offsets(20, 20);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(20, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Dance3", 1, 1073741824);
            prop.Settings_Offsets(21, 21);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(21, 0, prop, -1);
        }

        {
            // The only transform property. It takes slot 22, and since Speed starts at slot 25,
            // slots 22 to 24 belong to it.
            NetworkProperty_Transform prop = new NetworkProperty_Transform();
            prop.PropertyMeta = this;

            prop.Settings_Property("Transform", 1, 1073741824);
            prop.Settings_Offsets(22, 22);
            // Synchronized in world space rather than local space.
            prop.Settings_Space(TransformSpaces.World);
            // Each position axis gets compression from Create() with no arguments. The trailing
            // false is passed the same way to the rotation settings below.
            prop.Settings_Vector(PropertyFloatCompressionSettings.Create(), PropertyFloatCompressionSettings.Create(), PropertyFloatCompressionSettings.Create(), false);
            prop.Settings_Quaternion(PropertyFloatCompressionSettings.Create(), false);
            // Interpolation with 10f and true. Speed, AimPitchX, AimYawY and Mishap make the same
            // call.
            prop.Settings_Interpolation(10f, true);

            AddProperty(22, 0, prop, -1);
        }

        {
            NetworkProperty_Float prop = new NetworkProperty_Float();
            prop.PropertyMeta = this;

            prop.Settings_Property("Speed", 1, 1073741824);
            // Speed takes slots 25 and 26, since the next property starts at 27. Each float here
            // that also calls Settings_Interpolation spans two slots, while SpeedForward,
            // SpeedStrafe and JumpID, which do not, take one slot each.
            prop.Settings_Offsets(23, 25);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);
            // IsAngle is false, so this value is not treated as an angle. Every float in this
            // table passes the same setting.
            prop.Settings_Float(new PropertyFloatSettings() { IsAngle = false });
            // This second Settings_Float overload sets compression, separately from the float
            // settings passed just above.
            prop.Settings_Float(PropertyFloatCompressionSettings.Create());
            prop.Settings_Interpolation(10f, true);

            AddProperty(23, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Silhouette", 1, 1073741824);
            // Index 24 but slot 27. From here on, the slot runs three ahead of the index: two
            // extra slots for Transform and one for Speed.
            prop.Settings_Offsets(24, 27);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(24, 0, prop, -1);
        }

        {
            NetworkProperty_Trigger prop = new NetworkProperty_Trigger();
            prop.PropertyMeta = this;

            prop.Settings_Property("Jump", 1, 1073741824);
            prop.Settings_Offsets(25, 28);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(25, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Hover", 1, 1073741824);
            prop.Settings_Offsets(26, 29);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(26, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Fishing", 1, 1073741824);
            prop.Settings_Offsets(27, 30);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(27, 0, prop, -1);
        }

        {
            // The only integer property in the table.
            NetworkProperty_Integer prop = new NetworkProperty_Integer();
            prop.PropertyMeta = this;

            prop.Settings_Property("AttackType", 1, 1073741824);
            prop.Settings_Offsets(28, 31);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);
            // Int compression comes from Create() with no arguments.
            prop.Settings_Integer(PropertyIntCompressionSettings.Create());

            AddProperty(28, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("DanceStarter", 1, 1073741824);
            prop.Settings_Offsets(29, 32);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(29, 0, prop, -1);
        }

        {
            NetworkProperty_Trigger prop = new NetworkProperty_Trigger();
            prop.PropertyMeta = this;

            prop.Settings_Property("HitMe", 1, 1073741824);
            prop.Settings_Offsets(30, 33);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(30, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("PushButton", 1, 1073741824);
            prop.Settings_Offsets(31, 34);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(31, 0, prop, -1);
        }

        {
            NetworkProperty_Float prop = new NetworkProperty_Float();
            prop.PropertyMeta = this;

            prop.Settings_Property("SpeedForward", 1, 1073741824);
            // This float has no Settings_Interpolation call and takes a single slot, since
            // SpeedStrafe follows at slot 36.
            prop.Settings_Offsets(32, 35);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);
            prop.Settings_Float(new PropertyFloatSettings() { IsAngle = false });
            prop.Settings_Float(PropertyFloatCompressionSettings.Create());

            AddProperty(32, 0, prop, -1);
        }

        {
            NetworkProperty_Float prop = new NetworkProperty_Float();
            prop.PropertyMeta = this;

            prop.Settings_Property("SpeedStrafe", 1, 1073741824);
            prop.Settings_Offsets(33, 36);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);
            prop.Settings_Float(new PropertyFloatSettings() { IsAngle = false });
            prop.Settings_Float(PropertyFloatCompressionSettings.Create());

            AddProperty(33, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Drink", 1, 1073741824);
            prop.Settings_Offsets(34, 37);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(34, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Left", 1, 1073741824);
            prop.Settings_Offsets(35, 38);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(35, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Right", 1, 1073741824);
            prop.Settings_Offsets(36, 39);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(36, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Forward", 1, 1073741824);
            prop.Settings_Offsets(37, 40);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(37, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Back", 1, 1073741824);
            prop.Settings_Offsets(38, 41);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(38, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Aim", 1, 1073741824);
            prop.Settings_Offsets(39, 42);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(39, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Sleep", 1, 1073741824);
            prop.Settings_Offsets(40, 43);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(40, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Sit", 1, 1073741824);
            prop.Settings_Offsets(41, 44);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(41, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Chair", 1, 1073741824);
            prop.Settings_Offsets(42, 45);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(42, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Bed", 1, 1073741824);
            prop.Settings_Offsets(43, 46);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(43, 0, prop, -1);
        }

        {
            NetworkProperty_Float prop = new NetworkProperty_Float();
            prop.PropertyMeta = this;

            prop.Settings_Property("AimPitchX", 1, 1073741824);
            prop.Settings_Offsets(44, 47);
            // MecanimMode.Disabled, so this float is not tied to an animator parameter. AimYawY
            // and JumpID are set the same way.
            prop.Settings_Mecanim(MecanimMode.Disabled, MecanimDirection.UsingAnimatorMethods, 0, 0);
            prop.Settings_Float(new PropertyFloatSettings() { IsAngle = false });
            prop.Settings_Float(PropertyFloatCompressionSettings.Create());
            prop.Settings_Interpolation(10f, true);

            AddProperty(44, 0, prop, -1);
        }

        {
            NetworkProperty_Float prop = new NetworkProperty_Float();
            prop.PropertyMeta = this;

            prop.Settings_Property("AimYawY", 1, 1073741824);
            // Slot 49, two past AimPitchX at 47, because that interpolated float takes two slots.
            prop.Settings_Offsets(45, 49);
            prop.Settings_Mecanim(MecanimMode.Disabled, MecanimDirection.UsingAnimatorMethods, 0, 0);
            prop.Settings_Float(new PropertyFloatSettings() { IsAngle = false });
            prop.Settings_Float(PropertyFloatCompressionSettings.Create());
            prop.Settings_Interpolation(10f, true);

            AddProperty(45, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Brake", 1, 1073741824);
            // Slot 51 follows AimYawY's two slots, so the slot now runs five ahead of the index:
            // Transform two, then Speed, AimPitchX and AimYawY one each.
            prop.Settings_Offsets(46, 51);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(46, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("CallHorse", 1, 1073741824);
            prop.Settings_Offsets(47, 52);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(47, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Feed", 1, 1073741824);
            prop.Settings_Offsets(48, 53);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(48, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Walk", 1, 1073741824);
            prop.Settings_Offsets(49, 54);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(49, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Trot", 1, 1073741824);
            prop.Settings_Offsets(50, 55);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(50, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("Gallop", 1, 1073741824);
            prop.Settings_Offsets(51, 56);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(51, 0, prop, -1);
        }

        {
            NetworkProperty_Float prop = new NetworkProperty_Float();
            prop.PropertyMeta = this;

            prop.Settings_Property("Mishap", 1, 1073741824);
            // Another interpolated float, in slots 57 and 58, which pushes DigPick to slot 59.
            prop.Settings_Offsets(52, 57);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);
            prop.Settings_Float(new PropertyFloatSettings() { IsAngle = false });
            prop.Settings_Float(PropertyFloatCompressionSettings.Create());
            prop.Settings_Interpolation(10f, true);

            AddProperty(52, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("DigPick", 1, 1073741824);
            prop.Settings_Offsets(53, 59);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(53, 0, prop, -1);
        }

        {
            NetworkProperty_Float prop = new NetworkProperty_Float();
            prop.PropertyMeta = this;

            prop.Settings_Property("JumpID", 1, 1073741824);
            prop.Settings_Offsets(54, 60);
            // Neither tied to the animator nor interpolated, so it takes the single slot 60.
            prop.Settings_Mecanim(MecanimMode.Disabled, MecanimDirection.UsingAnimatorMethods, 0, 0);
            prop.Settings_Float(new PropertyFloatSettings() { IsAngle = false });
            prop.Settings_Float(PropertyFloatCompressionSettings.Create());

            AddProperty(54, 0, prop, -1);
        }

        {
            NetworkProperty_Bool prop = new NetworkProperty_Bool();
            prop.PropertyMeta = this;

            prop.Settings_Property("UseTorch", 1, 1073741824);
            prop.Settings_Offsets(55, 61);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(55, 0, prop, -1);
        }

        {
            NetworkProperty_Trigger prop = new NetworkProperty_Trigger();
            prop.PropertyMeta = this;

            // The last property: index 56 and slot 62, which is why CountProperties is 57 and
            // CountStorage is 63. Adding a property after it means raising both counts and the
            // array size.
            prop.Settings_Property("BeginLand", 1, -1073741824);
            prop.Settings_Offsets(56, 62);
            prop.Settings_Mecanim(MecanimMode.Parameter, MecanimDirection.UsingAnimatorMethods, 0, 0);

            AddProperty(56, 0, prop, -1);
        }

        // Runs only after all 57 properties are added, so the base class receives the complete
        // table. The pool is created after it.
        base.InitMeta();

        ////
        //  Make sure we have an instance of the pool
        ////

        _pool = new ObjectPool<PlayerState>();
    }
}
