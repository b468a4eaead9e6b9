/*
 * Describes a networked state with a single Transform property and pools its instances. The static
 * constructor creates the singleton and runs InitMeta, which sets counts, packet limits and
 * instantiation compression and adds the Transform at index 0. It then calls the base setup and
 * creates the pool behind IFactory.Create and Return. TypeObject reports the IEntityState
 * interface, not the concrete class.
 */
using System;
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated metamodel of the EntityState state.
/// </summary>
internal class EntityState_Meta : NetworkState_Meta, ISerializerFactory {
  
  // the singleton instance of this instance
  internal static EntityState_Meta Instance;
  
  // internal, pooled factory for the states
  internal ObjectPool<EntityState> _pool;
  
  // static constructor will initialize singleton
  static EntityState_Meta() {
    Instance = new EntityState_Meta();
    Instance.InitMeta();
  }
  
  
  public EntityState_Meta() {
  }
  
  TypeId IFactory.TypeId {
    get {
      return TypeId;
    }
  }
  
  UniqueId IFactory.TypeKey {
    get {
      return new UniqueId((Byte) 230, (Byte) 75, (Byte) 47, (Byte) 96, (Byte) 35, (Byte) 145, (Byte) 140, (Byte) 68, (Byte) 147, (Byte) 166, (Byte) 200, (Byte) 141, (Byte) 119, (Byte) 67, (Byte) 74, (Byte) 37);
    }
  }

  Type IFactory.TypeObject {
    get {
      return typeof(IEntityState);
    }
  }
  
  internal override void InitObject(NetworkObj obj, NetworkObj_Meta.Offsets offsets) {
  }
  
  internal override void InitMeta() {
    // initialize meta variables
    TypeId = new Bolt.TypeId(12);
    // Three storage values with only one property declared: the Transform added below at offset 0.
    CountStorage = 3;
    CountObjects = 1;
    CountProperties = 1;
    Properties = new Bolt.NetworkPropertyInfo[1];
    
    // A single property needs only one index bit.
    PropertyIdBits = 1;
    PacketMaxBits = 512;
    PacketMaxProperties = 16;
    // Five bits can hold a property count from 0 up to PacketMaxProperties = 16, which four bits
    // (at most 15) could not.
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
      AddProperty(0, 0, _property, -1);
    }
    
    // base.InitMeta runs only after the property is added, and the pool is created last, so
    // IFactory.Create depends on the static constructor having finished.
    base.InitMeta();
    _pool = new ObjectPool<EntityState>();
  }
  
  object IFactory.Create() {
    return _pool.Get();
  }

  void IFactory.Return(object objToReturn) {
    _pool.Return(objToReturn as EntityState);
  }
}
