/*
 * Builds, once, the property layout that HorseState reads through. That layout is twenty-one
 * network properties, each with a name, an index and a storage slot, registered in order by
 * InitMeta. The static constructor creates the single Instance and runs InitMeta, which also
 * creates the object pool, so IFactory.Create and IFactory.Return find _pool already set. Through
 * IFactory the class reports its type id, a fixed type key and the IHorseState interface type, and
 * hands out pooled HorseState objects.
 */
using Bolt;

internal class HorseState_Meta : Bolt.NetworkState_Meta, Bolt.ISerializerFactory, Bolt.IFactory
{
  /// <summary>
  /// Only the static constructor sets this, and HorseState's constructor passes it to its base.
  /// </summary>
  internal static HorseState_Meta Instance;
  /// <summary>
  /// Stays null until InitMeta reaches its last statement, which assigns it.
  /// </summary>
  internal Bolt.ObjectPool<HorseState> _pool;
  /// <summary>
  /// Runs before the first access to Instance, so every caller sees a meta whose InitMeta has
  /// already completed.
  /// </summary>
  static HorseState_Meta()
  {
    Instance = new HorseState_Meta();
    Instance.InitMeta();
  }
  public HorseState_Meta()
  {
  }
  /// <summary>
  /// Exposes the TypeId value that InitMeta sets to 10.
  /// </summary>
  Bolt.TypeId IFactory.TypeId
  {
    get
    {
      return TypeId;
    }
  }
  /// <summary>
  /// Builds a new UniqueId from the same sixteen literal bytes on each call, so the key never
  /// changes between calls.
  /// </summary>
  Bolt.UniqueId IFactory.TypeKey
  {
    get
    {
      return new Bolt.UniqueId(53, 208, 171, 184, 245, 105, 165, 74, 182, 165, 35, 58, 108, 18, 119, 37);
    }
  }
  /// <summary>
  /// Maps this meta to the IHorseState interface rather than to the concrete HorseState class.
  /// </summary>
  System.Type IFactory.TypeObject
  {
    get
    {
      return typeof(IHorseState);
    }
  }
  internal override void InitObject(Bolt.NetworkObj obj, Bolt.NetworkObj_Meta.Offsets offsets)
  {
  }
  /// <summary>
  /// Sets the counts and packet limits, registers the twenty-one properties, calls base.InitMeta,
  /// and only then creates _pool.
  /// </summary>
  internal override void InitMeta()
  {
    // Differs from the 8 used by UnitState_Meta.
    TypeId = new Bolt.TypeId(10);
    // The highest slot used is 23 (Brake), so slots 0 through 23 give twenty-four.
    CountStorage = 24;
    CountObjects = 1;
    // Matches the length of the Properties array and the indices 0 to 20 passed to AddProperty.
    CountProperties = 21;
    Properties = new Bolt.NetworkPropertyInfo[21];
    // Five bits give 32 distinct values, enough for indices 0 to 20; four bits would stop at 15.
    PropertyIdBits = 5;
    PacketMaxBits = 512;
    // Five bits count from 0 to 31, which covers the 16 set just above.
    PacketMaxProperties = 16;
    PacketMaxPropertiesBits = 5;
    // Instantiation position and rotation use default float compression on every axis.
    InstantiationPositionCompression = Bolt.PropertyVectorCompressionSettings.Create(Bolt.PropertyFloatCompressionSettings.Create(), Bolt.PropertyFloatCompressionSettings.Create(), Bolt.PropertyFloatCompressionSettings.Create());
    InstantiationRotationCompression = Bolt.PropertyQuaternionCompression.Create(Bolt.PropertyFloatCompressionSettings.Create());
    // Transform is property 0 at storage slot 0. As UnitState_Meta's CountStorage of 3 shows, it
    // spans slots 0 to 2, which is why Speed starts at slot 3.
    Bolt.NetworkProperty_Transform transformProperty = new Bolt.NetworkProperty_Transform();
    transformProperty.PropertyMeta = this;
    transformProperty.Settings_Property("Transform", 1, 1073741824);
    // The first argument matches the AddProperty index and the second is the storage slot, so
    // HorseState.Transform reads slot 0.
    transformProperty.Settings_Offsets(0, 0);
    transformProperty.Settings_Space(Bolt.TransformSpaces.Local);
    transformProperty.Settings_Vector(Bolt.PropertyFloatCompressionSettings.Create(), Bolt.PropertyFloatCompressionSettings.Create(), Bolt.PropertyFloatCompressionSettings.Create(), false);
    transformProperty.Settings_Quaternion(Bolt.PropertyFloatCompressionSettings.Create(), false);
    // Transform and Mishap are the only properties given Settings_Interpolation, both with the
    // same arguments.
    transformProperty.Settings_Interpolation(10, true);
    // Registers under index 0, and each later call uses the next index, up to 20.
    AddProperty(0, 0, transformProperty, -1);
    Bolt.NetworkProperty_Float speedProperty = new Bolt.NetworkProperty_Float();
    speedProperty.PropertyMeta = this;
    speedProperty.Settings_Property("Speed", 1, 1073741824);
    // Index 1 goes to slot 3. From here on, each slot is the index plus 2 until Brake breaks the
    // pattern.
    speedProperty.Settings_Offsets(1, 3);
    // Every property after Transform is tied to an animator parameter with these same Mecanim
    // arguments.
    speedProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
    // There are two Settings_Float overloads: this one marks the value as not an angle, and the
    // next sets default compression.
    speedProperty.Settings_Float(new Bolt.PropertyFloatSettings() { IsAngle = false });
    speedProperty.Settings_Float(Bolt.PropertyFloatCompressionSettings.Create());
    AddProperty(1, 0, speedProperty, -1);
    {
      // Each property gets its own block, so the local name can be reused without clashing.
      Bolt.NetworkProperty_Bool boolProperty = new Bolt.NetworkProperty_Bool();
      boolProperty.PropertyMeta = this;
      boolProperty.Settings_Property("Attack1", 1, 1073741824);
      boolProperty.Settings_Offsets(2, 4);
      boolProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(2, 0, boolProperty, -1);
    }
    {
      Bolt.NetworkProperty_Bool boolProperty = new Bolt.NetworkProperty_Bool();
      boolProperty.PropertyMeta = this;
      boolProperty.Settings_Property("Attack2", 1, 1073741824);
      boolProperty.Settings_Offsets(3, 5);
      boolProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(3, 0, boolProperty, -1);
    }
    {
      Bolt.NetworkProperty_Bool boolProperty = new Bolt.NetworkProperty_Bool();
      boolProperty.PropertyMeta = this;
      boolProperty.Settings_Property("Death", 1, 1073741824);
      boolProperty.Settings_Offsets(4, 6);
      boolProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(4, 0, boolProperty, -1);
    }
    {
      Bolt.NetworkProperty_Float floatProperty = new Bolt.NetworkProperty_Float();
      floatProperty.PropertyMeta = this;
      floatProperty.Settings_Property("Idle", 1, 1073741824);
      floatProperty.Settings_Offsets(5, 7);
      floatProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      floatProperty.Settings_Float(new Bolt.PropertyFloatSettings() { IsAngle = false });
      floatProperty.Settings_Float(Bolt.PropertyFloatCompressionSettings.Create());
      AddProperty(5, 0, floatProperty, -1);
    }
    {
      Bolt.NetworkProperty_Bool boolProperty = new Bolt.NetworkProperty_Bool();
      boolProperty.PropertyMeta = this;
      boolProperty.Settings_Property("Aware", 1, 1073741824);
      boolProperty.Settings_Offsets(6, 8);
      boolProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(6, 0, boolProperty, -1);
    }
    {
      Bolt.NetworkProperty_Bool boolProperty = new Bolt.NetworkProperty_Bool();
      boolProperty.PropertyMeta = this;
      boolProperty.Settings_Property("Attack3", 1, 1073741824);
      boolProperty.Settings_Offsets(7, 9);
      boolProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(7, 0, boolProperty, -1);
    }
    {
      Bolt.NetworkProperty_Bool boolProperty = new Bolt.NetworkProperty_Bool();
      boolProperty.PropertyMeta = this;
      boolProperty.Settings_Property("Sleep", 1, 1073741824);
      boolProperty.Settings_Offsets(8, 10);
      boolProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(8, 0, boolProperty, -1);
    }
    {
      // Jump is a trigger, not a bool. HorseState exposes slot 11 as the OnJump delegate, which
      // can be read and replaced.
      Bolt.NetworkProperty_Trigger triggerProperty = new Bolt.NetworkProperty_Trigger();
      triggerProperty.PropertyMeta = this;
      triggerProperty.Settings_Property("Jump", 1, 1073741824);
      triggerProperty.Settings_Offsets(9, 11);
      triggerProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(9, 0, triggerProperty, -1);
    }
    {
      Bolt.NetworkProperty_Bool boolProperty = new Bolt.NetworkProperty_Bool();
      boolProperty.PropertyMeta = this;
      boolProperty.Settings_Property("Fall", 1, 1073741824);
      boolProperty.Settings_Offsets(10, 12);
      boolProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(10, 0, boolProperty, -1);
    }
    {
      Bolt.NetworkProperty_Bool boolProperty = new Bolt.NetworkProperty_Bool();
      boolProperty.PropertyMeta = this;
      boolProperty.Settings_Property("Swim", 1, 1073741824);
      boolProperty.Settings_Offsets(11, 13);
      boolProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(11, 0, boolProperty, -1);
    }
    {
      Bolt.NetworkProperty_Bool boolProperty = new Bolt.NetworkProperty_Bool();
      boolProperty.PropertyMeta = this;
      boolProperty.Settings_Property("Left", 1, 1073741824);
      boolProperty.Settings_Offsets(12, 14);
      boolProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(12, 0, boolProperty, -1);
    }
    {
      Bolt.NetworkProperty_Bool boolProperty = new Bolt.NetworkProperty_Bool();
      boolProperty.PropertyMeta = this;
      boolProperty.Settings_Property("Right", 1, 1073741824);
      boolProperty.Settings_Offsets(13, 15);
      boolProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(13, 0, boolProperty, -1);
    }
    {
      Bolt.NetworkProperty_Bool boolProperty = new Bolt.NetworkProperty_Bool();
      boolProperty.PropertyMeta = this;
      boolProperty.Settings_Property("Walk", 1, 1073741824);
      boolProperty.Settings_Offsets(14, 16);
      boolProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(14, 0, boolProperty, -1);
    }
    {
      Bolt.NetworkProperty_Bool boolProperty = new Bolt.NetworkProperty_Bool();
      boolProperty.PropertyMeta = this;
      boolProperty.Settings_Property("Trot", 1, 1073741824);
      boolProperty.Settings_Offsets(15, 17);
      boolProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(15, 0, boolProperty, -1);
    }
    {
      Bolt.NetworkProperty_Bool boolProperty = new Bolt.NetworkProperty_Bool();
      boolProperty.PropertyMeta = this;
      boolProperty.Settings_Property("Gallop", 1, 1073741824);
      boolProperty.Settings_Offsets(16, 18);
      boolProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(16, 0, boolProperty, -1);
    }
    {
      // CallReact, the second trigger, backs HorseState.OnCallReact at slot 19.
      Bolt.NetworkProperty_Trigger triggerProperty = new Bolt.NetworkProperty_Trigger();
      triggerProperty.PropertyMeta = this;
      triggerProperty.Settings_Property("CallReact", 1, 1073741824);
      triggerProperty.Settings_Offsets(17, 19);
      triggerProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(17, 0, triggerProperty, -1);
    }
    {
      Bolt.NetworkProperty_Bool boolProperty = new Bolt.NetworkProperty_Bool();
      boolProperty.PropertyMeta = this;
      boolProperty.Settings_Property("Feed", 1, 1073741824);
      boolProperty.Settings_Offsets(18, 20);
      boolProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(18, 0, boolProperty, -1);
    }
    {
      Bolt.NetworkProperty_Float floatProperty = new Bolt.NetworkProperty_Float();
      floatProperty.PropertyMeta = this;
      floatProperty.Settings_Property("Mishap", 1, 1073741824);
      // Mishap takes index 19 and slot 21, the last property laid out by the index-plus-two rule.
      floatProperty.Settings_Offsets(19, 21);
      floatProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      floatProperty.Settings_Float(new Bolt.PropertyFloatSettings() { IsAngle = false });
      floatProperty.Settings_Float(Bolt.PropertyFloatCompressionSettings.Create());
      floatProperty.Settings_Interpolation(10, true);
      AddProperty(19, 0, floatProperty, -1);
    }
    {
      Bolt.NetworkProperty_Trigger triggerProperty = new Bolt.NetworkProperty_Trigger();
      triggerProperty.PropertyMeta = this;
      triggerProperty.Settings_Property("Brake", 1, 1073741824);
      // Brake jumps to slot 23 instead of 22, so slot 22 is counted in CountStorage but tied to no
      // property. HorseState.OnBrake reads slot 23.
      triggerProperty.Settings_Offsets(20, 23);
      triggerProperty.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0, 0);
      AddProperty(20, 0, triggerProperty, -1);
    }
    // Runs after every property is registered.
    base.InitMeta();
    // Created last, so _pool is set only once the layout is complete.
    _pool = new Bolt.ObjectPool<HorseState>();
  }
  /// <summary>
  /// Takes a HorseState from _pool, typed as object for the IFactory contract.
  /// </summary>
  object IFactory.Create()
  {
    return _pool.Get();
  }
  /// <summary>
  /// The 'as' cast yields null for anything that is not a HorseState, and that null is what reaches
  /// the pool.
  /// </summary>
  void IFactory.Return(object objToReturn)
  {
    _pool.Return(objToReturn as HorseState);
  }
}
