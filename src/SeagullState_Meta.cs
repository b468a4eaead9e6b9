/*
 * Defines the layout of a networked state made of a Transform plus nine animator-linked values,
 * and pools its instances. The static constructor creates the singleton and runs InitMeta, which
 * sets counts and packet limits and adds ten properties at indexes 0 to 9. It then runs the base
 * setup and creates the pool behind IFactory.Create and Return. The nine non-transform properties
 * are Mecanim parameters driven through animator methods: two floats and seven bools. TypeObject
 * reports ISeagullState rather than the concrete class.
 */
using System;
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated metamodel of the SeagullState state.
/// </summary>
internal class SeagullState_Meta : NetworkState_Meta, ISerializerFactory {
  
  // the singleton instance of this instance
  internal static SeagullState_Meta Instance;
  
  // internal, pooled factory for the states
  internal ObjectPool<SeagullState> _pool;
  
  // static constructor will initialize singleton
  static SeagullState_Meta() {
    Instance = new SeagullState_Meta();
    // Instance is assigned before InitMeta, so it is already non-null while the properties are
    // being built.
    Instance.InitMeta();
  }
  
  
  public SeagullState_Meta() {
  }
  
  TypeId IFactory.TypeId {
    get {
      return TypeId;
    }
  }
  
  UniqueId IFactory.TypeKey {
    get {
      return new UniqueId((Byte) 41, (Byte) 22, (Byte) 82, (Byte) 34, (Byte) 54, (Byte) 100, (Byte) 129, (Byte) 76, (Byte) 128, (Byte) 237, (Byte) 133, (Byte) 18, (Byte) 201, (Byte) 214, (Byte) 170, (Byte) 115);
    }
  }

  Type IFactory.TypeObject {
    get {
      return typeof(ISeagullState);
    }
  }
  
  internal override void InitObject(NetworkObj obj, NetworkObj_Meta.Offsets offsets) {
  }
  
  internal override void InitMeta() {
    // initialize meta variables
    TypeId = new Bolt.TypeId(11);
    // Storage offsets below are 0 for Transform and 3 through 11 for the other nine properties.
    // Twelve values therefore cover them all, with slots 0 to 2 before the first non-transform
    // offset.
    CountStorage = 12;
    CountObjects = 1;
    CountProperties = 10;
    Properties = new Bolt.NetworkPropertyInfo[10];
    
    // Ten properties need 4 index bits: 3 bits give only 8 distinct values, while 4 give 16.
    PropertyIdBits = 4;
    PacketMaxBits = 512;
    PacketMaxProperties = 16;
    // Five bits hold a property count of 0 to 16; four bits would stop at 15.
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
      // Each block passes the same index to Settings_Offsets and AddProperty. The indexes run 0 to
      // 9 without gaps, filling the ten-entry Properties array.
      AddProperty(0, 0, _property, -1);
    }
    {
      NetworkProperty_Float _property = new NetworkProperty_Float();
      _property.PropertyMeta = this;
      _property.Settings_Property("Speed", 1 << 0, 1 << 30);
      // Speed's storage offset is 3, the first after the Transform's range, and each later
      // property adds one, ending with Fly at 11.
      _property.Settings_Offsets(1, 3);
      _property.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0F, 0);
      // Two Settings_Float calls: the first marks the value as not an angle, the second applies
      // default float compression; Idle repeats the same pair.
      _property.Settings_Float(new PropertyFloatSettings() { IsAngle = false });
      _property.Settings_Float(PropertyFloatCompressionSettings.Create());
      AddProperty(1, 0, _property, -1);
    }
    {
      NetworkProperty_Bool _property = new NetworkProperty_Bool();
      _property.PropertyMeta = this;
      _property.Settings_Property("Attack1", 1 << 0, 1 << 30);
      _property.Settings_Offsets(2, 4);
      // Every bool property uses this same Mecanim call and differs only in name and offsets.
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
    {
      NetworkProperty_Bool _property = new NetworkProperty_Bool();
      _property.PropertyMeta = this;
      _property.Settings_Property("Fly", 1 << 0, (1 << 30) | (-1 << 31));
      _property.Settings_Offsets(9, 11);
      _property.Settings_Mecanim(Bolt.MecanimMode.Parameter, Bolt.MecanimDirection.UsingAnimatorMethods, 0F, 0);
      AddProperty(9, 0, _property, -1);
    }
    
    // base.InitMeta runs only after all ten properties are added, and the pool is created last.
    base.InitMeta();
    _pool = new ObjectPool<SeagullState>();
  }
  
  object IFactory.Create() {
    return _pool.Get();
  }

  void IFactory.Return(object objToReturn) {
    _pool.Return(objToReturn as SeagullState);
  }
}
