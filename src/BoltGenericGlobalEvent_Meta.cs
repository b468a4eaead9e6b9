using System;
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated metamodel of the BoltGenericGlobalEvent event.
/// </summary>
internal class BoltGenericGlobalEvent_Meta : Event_Meta, IEventFactory {
  
  // the singleton instance of this instance
  internal static BoltGenericGlobalEvent_Meta Instance;
  
  // internal, pooled factory for the events
  internal ObjectPool<BoltGenericGlobalEvent> _pool;
  
  // static constructor will initialize singleton
  static BoltGenericGlobalEvent_Meta() {
    Instance = new BoltGenericGlobalEvent_Meta();
    Instance.InitMeta();
  }
  
  
  public BoltGenericGlobalEvent_Meta() {
  }
  
  TypeId IFactory.TypeId {
    get {
      return TypeId;
    }
  }
  
  UniqueId IFactory.TypeKey {
    get {
      return new UniqueId((Byte) 76, (Byte) 151, (Byte) 172, (Byte) 125, (Byte) 54, (Byte) 96, (Byte) 79, (Byte) 183, (Byte) 163, (Byte) 180, (Byte) 143, (Byte) 84, (Byte) 242, (Byte) 165, (Byte) 40, (Byte) 72);
    }
  }

  Type IFactory.TypeObject {
    get {
      return typeof(BoltGenericGlobalEvent);
    }
  }
  
  internal override void InitObject(NetworkObj obj, NetworkObj_Meta.Offsets offsets) {
  }
  
  internal override void InitMeta() {
    // initialize meta variables
    TypeId = new Bolt.TypeId(5);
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
    _pool = new ObjectPool<BoltGenericGlobalEvent>();
  }
  
  object IFactory.Create() {
    return _pool.Get();
  }
  
  void IFactory.Return(object objToReturn) {
    _pool.Return(objToReturn as BoltGenericGlobalEvent);
  }
  
}
