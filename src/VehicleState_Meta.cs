/*
 * Describes a networked state made of one Transform property and keeps a pool of its instances.
 * InitMeta runs once from the static constructor. It sets type id 13, storage and property counts,
 * packet limits and instantiation compression, then adds the Transform at index 0. Finally it
 * calls the base setup and builds the pool used by IFactory.Create and Return. TypeObject reports
 * the IVehicleState interface.
 */
using System;
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated metamodel of the VehicleState state.
/// </summary>
internal class VehicleState_Meta : NetworkState_Meta, ISerializerFactory {
  
  // the singleton instance of this instance
  internal static VehicleState_Meta Instance;
  
  // internal, pooled factory for the states
  internal ObjectPool<VehicleState> _pool;
  
  // static constructor will initialize singleton
  static VehicleState_Meta() {
    Instance = new VehicleState_Meta();
    Instance.InitMeta();
  }
  
  
  public VehicleState_Meta() {
  }
  
  TypeId IFactory.TypeId {
    get {
      return TypeId;
    }
  }
  
  UniqueId IFactory.TypeKey {
    get {
      return new UniqueId((Byte) 161, (Byte) 53, (Byte) 185, (Byte) 106, (Byte) 101, (Byte) 248, (Byte) 189, (Byte) 71, (Byte) 185, (Byte) 108, (Byte) 3, (Byte) 177, (Byte) 70, (Byte) 84, (Byte) 196, (Byte) 67);
    }
  }

  Type IFactory.TypeObject {
    get {
      return typeof(IVehicleState);
    }
  }
  
  internal override void InitObject(NetworkObj obj, NetworkObj_Meta.Offsets offsets) {
  }
  
  internal override void InitMeta() {
    // initialize meta variables
    TypeId = new Bolt.TypeId(13);
    // Three storage values with only one property declared: the Transform at offset 0.
    CountStorage = 3;
    CountObjects = 1;
    CountProperties = 1;
    Properties = new Bolt.NetworkPropertyInfo[1];
    
    // With a single property, one index bit is enough.
    PropertyIdBits = 1;
    PacketMaxBits = 512;
    PacketMaxProperties = 16;
    // Five bits can express any count from 0 to the 16-property packet limit, one more than four
    // bits allow.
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
      // The property takes index 0, the same index given to Settings_Offsets, and fills the
      // one-entry Properties array.
      AddProperty(0, 0, _property, -1);
    }
    
    // The base setup follows the property registration, and the pool is built last, so pooled
    // creation relies on the static constructor having completed.
    base.InitMeta();
    _pool = new ObjectPool<VehicleState>();
  }
  
  object IFactory.Create() {
    return _pool.Get();
  }

  void IFactory.Return(object objToReturn) {
    _pool.Return(objToReturn as VehicleState);
  }
}
