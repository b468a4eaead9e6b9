/*
 * AnimalState_Meta describes the networked AnimalState to Bolt and hands out its instances. The
 * static constructor builds one shared instance and runs InitMeta on it once. InitMeta registers
 * nine properties in index order: the transform, two floats and six bools, each tied to an
 * animator parameter. It then creates the object pool that Create and Return draw from and give
 * back to, so the factory methods depend on InitMeta having run first.
 */
using System;
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated metamodel of the AnimalState state.
/// </summary>
internal class AnimalState_Meta : NetworkState_Meta, ISerializerFactory {
  
  // the singleton instance of this instance
  internal static AnimalState_Meta Instance;
  
  // internal, pooled factory for the states
  internal ObjectPool<AnimalState> _pool;
  
  // static constructor will initialize singleton
  static AnimalState_Meta() {
    // Create and Return use _pool, which exists only after InitMeta, so the shared instance is set
    // up here before any code can reach it through Instance.
    Instance = new AnimalState_Meta();
    Instance.InitMeta();
  }
  
  
  /// <summary>
  /// An instance made with this constructor has no properties and no pool until InitMeta is called
  /// on it.
  /// </summary>
  public AnimalState_Meta() {
  }
  TypeId IFactory.TypeId {
    get {
      return TypeId;
    }
  }
  UniqueId IFactory.TypeKey {
    get {
      // Each read builds a new UniqueId from the same sixteen fixed bytes.
      return new UniqueId(52, 96, 190, 49, 32, 30, 105, 254, 218, 160, 238, 232, 185, 153, 127, 92);
    }
  }
  Type IFactory.TypeObject {
    get {
      // The factory reports the interface IAnimalState, not the pooled AnimalState class.
      return typeof(IAnimalState);
    }
  }
  
  internal override void InitObject(NetworkObj obj, NetworkObj_Meta.Offsets offsets) {
  }
  
  internal override void InitMeta() {
    // initialize meta variables
    TypeId = new Bolt.TypeId(9);
    // The second argument of each Settings_Offsets below is a storage index, running from 0 for
    // Transform to 10 for Sleep, so 11 slots. Indices 1 and 2 are not given to any other property.
    CountStorage = 11;
    CountObjects = 1;
    // With nine properties, ids 0 to 8 fit in PropertyIdBits = 4, since 2^4 = 16.
    CountProperties = 9;
    Properties = new Bolt.NetworkPropertyInfo[9];
    PropertyIdBits = 4;
    PacketMaxBits = 512;
    PacketMaxProperties = 16;
    // Five bits are needed to write a count from 0 up to PacketMaxProperties = 16.
    PacketMaxPropertiesBits = 5;
    InstantiationPositionCompression = Bolt.PropertyVectorCompressionSettings.Create(Bolt.PropertyFloatCompressionSettings.Create(),Bolt.PropertyFloatCompressionSettings.Create(),Bolt.PropertyFloatCompressionSettings.Create());
    InstantiationRotationCompression = Bolt.PropertyQuaternionCompression.Create(Bolt.PropertyFloatCompressionSettings.Create());

    {
      NetworkProperty_Transform _property = new NetworkProperty_Transform();
      _property.PropertyMeta = this;
      _property.Settings_Property("Transform", 1 << 0, 1 << 30);
      _property.Settings_Offsets(0, 0);
      _property.Settings_Space(Bolt.TransformSpaces.Local);
      _property.Settings_Vector(Bolt.PropertyFloatCompressionSettings.Create(), Bolt.PropertyFloatCompressionSettings.Create(), Bolt.PropertyFloatCompressionSettings.Create(), false);
      _property.Settings_Quaternion(Bolt.PropertyFloatCompressionSettings.Create(), false);
      _property.Settings_Interpolation(10, true);
      // The first argument is the slot in Properties, which has nine entries, so the blocks must
      // use 0 to 8 without gaps or repeats.
      AddProperty(0, 0, _property, -1);
    }
    {
      NetworkProperty_Float _property = new NetworkProperty_Float();
      _property.PropertyMeta = this;
      _property.Settings_Property("Speed", 1 << 0, 1 << 30);
      _property.Settings_Offsets(1, 3);
      _property.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0F, 0);
      _property.Settings_Float(new PropertyFloatSettings() { IsAngle = false });
      // This overload takes the compression settings, while the call above takes the angle flag.
      _property.Settings_Float(PropertyFloatCompressionSettings.Create());
      AddProperty(1, 0, _property, -1);
    }
    {
      NetworkProperty_Bool _property = new NetworkProperty_Bool();
      _property.PropertyMeta = this;
      _property.Settings_Property("Attack1", 1 << 0, 1 << 30);
      _property.Settings_Offsets(2, 4);
      _property.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0F, 0);
      AddProperty(2, 0, _property, -1);
    }
    {
      NetworkProperty_Bool _property = new NetworkProperty_Bool();
      _property.PropertyMeta = this;
      _property.Settings_Property("Attack2", 1 << 0, 1 << 30);
      _property.Settings_Offsets(3, 5);
      _property.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0F, 0);
      AddProperty(3, 0, _property, -1);
    }
    {
      NetworkProperty_Bool _property = new NetworkProperty_Bool();
      _property.PropertyMeta = this;
      _property.Settings_Property("Death", 1 << 0, 1 << 30);
      _property.Settings_Offsets(4, 6);
      _property.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0F, 0);
      AddProperty(4, 0, _property, -1);
    }
    {
      NetworkProperty_Float _property = new NetworkProperty_Float();
      _property.PropertyMeta = this;
      _property.Settings_Property("Idle", 1 << 0, 1 << 30);
      _property.Settings_Offsets(5, 7);
      _property.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0F, 0);
      _property.Settings_Float(new PropertyFloatSettings() { IsAngle = false });
      _property.Settings_Float(PropertyFloatCompressionSettings.Create());
      AddProperty(5, 0, _property, -1);
    }
    {
      NetworkProperty_Bool _property = new NetworkProperty_Bool();
      _property.PropertyMeta = this;
      _property.Settings_Property("Aware", 1 << 0, 1 << 30);
      _property.Settings_Offsets(6, 8);
      _property.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0F, 0);
      AddProperty(6, 0, _property, -1);
    }
    {
      NetworkProperty_Bool _property = new NetworkProperty_Bool();
      _property.PropertyMeta = this;
      _property.Settings_Property("Attack3", 1 << 0, 1 << 30);
      _property.Settings_Offsets(7, 9);
      _property.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0F, 0);
      AddProperty(7, 0, _property, -1);
    }
    {
      NetworkProperty_Bool _property = new NetworkProperty_Bool();
      _property.PropertyMeta = this;
      _property.Settings_Property("Sleep", 1 << 0, 1 << 30);
      _property.Settings_Offsets(8, 10);
      _property.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0F, 0);
      AddProperty(8, 0, _property, -1);
    }
    base.InitMeta();
    // The pool is created last, after all nine properties are registered and the base setup has
    // run.
    _pool = new ObjectPool<AnimalState>();
  }
  
  object IFactory.Create() {
    // The instance comes from the pool, so it may be one that was returned earlier.
    return _pool.Get();
  }

  void IFactory.Return(object objToReturn) {
    // Because of the as cast, any object that is not an AnimalState reaches the pool as null.
    _pool.Return(objToReturn as AnimalState);
  }
}
