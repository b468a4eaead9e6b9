using System;
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated metamodel of the BoltGenericUnitScopedEvent event.
/// </summary>
internal class BoltGenericUnitScopedEvent_Meta : Event_Meta, IEventFactory {
  
  // the singleton instance of this instance
  internal static BoltGenericUnitScopedEvent_Meta Instance;
  
  // internal, pooled factory for the events
  internal ObjectPool<BoltGenericUnitScopedEvent> _pool;
  
  // static constructor will initialize singleton
  static BoltGenericUnitScopedEvent_Meta() {
    Instance = new BoltGenericUnitScopedEvent_Meta();
    Instance.InitMeta();
  }
  
  
  public BoltGenericUnitScopedEvent_Meta() {
  }
  
  TypeId IFactory.TypeId {
    get {
      return TypeId;
    }
  }
  
  UniqueId IFactory.TypeKey {
    get {
      return new UniqueId((Byte) 177, (Byte) 238, (Byte) 64, (Byte) 29, (Byte) 218, (Byte) 28, (Byte) 72, (Byte) 247, (Byte) 187, (Byte) 251, (Byte) 3, (Byte) 241, (Byte) 121, (Byte) 149, (Byte) 162, (Byte) 76);
    }
  }

  Type IFactory.TypeObject {
    get {
      return typeof(BoltGenericUnitScopedEvent);
    }
  }
  
  internal override void InitObject(NetworkObj obj, NetworkObj_Meta.Offsets offsets) {
  }
  
  internal override void InitMeta() {
    // initialize meta variables
    TypeId = new Bolt.TypeId(6);
    // The Payload token is the only property and takes the only storage slot.
    CountStorage = 1;
    CountObjects = 1;
    CountProperties = 1;
    Properties = new Bolt.NetworkPropertyInfo[1];
    
    {
      NetworkProperty_ProtocolToken _property = new NetworkProperty_ProtocolToken();
      _property.PropertyMeta = this;
      _property.Settings_Property("Payload", 1, -1073741824);
      _property.Settings_Offsets(0, 0);
      AddProperty(0, 0, _property, -1);
    }
    
    base.InitMeta();
    _pool = new ObjectPool<BoltGenericUnitScopedEvent>();
  }
  
  object IFactory.Create() {
    return _pool.Get();
  }
  
  void IFactory.Return(object objToReturn) {
    _pool.Return(objToReturn as BoltGenericUnitScopedEvent);
  }
  
}
