/*
 * Builds events aimed at one networked entity, each carrying a protocol-token payload held in one
 * storage value. Each Create and obsolete Raise path checks that the entity exists, is attached
 * and is owned locally. Only then does it take an instance from Factory.NewEvent by the meta type
 * key and set targets, target entity and reliability.
 */
using System;
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated runtime implementation of the BoltGenericUnitScopedEvent event.
/// </summary>
public class BoltGenericUnitScopedEvent : Event {
  
  public BoltGenericUnitScopedEvent() : base(BoltGenericUnitScopedEvent_Meta.Instance) {
  }
  
  public Bolt.IProtocolToken Payload {
    get {
      return Storage.Values[OffsetStorage].ProtocolToken;
    }
    
    set {
      IProtocolToken __old = Storage.Values[OffsetStorage].ProtocolToken;
      Storage.Values[OffsetStorage].ProtocolToken = value;
      if (Bolt.NetworkValue.Diff(__old, value)) {
      }
    }
  }
  
  public override string ToString() {
    return string.Format("[, this.Payload, this.Payload]", Payload);
  }
  
  [Obsolete("This method is obsolete, use 'Create' instead")]
  static public BoltGenericUnitScopedEvent Raise(BoltEntity entity) {
    return Create(entity, EntityTargets.OnlyOwner);
  }
  
  [Obsolete("This method is obsolete, use 'Create' instead")]
  static public BoltGenericUnitScopedEvent Raise(BoltEntity entity, EntityTargets targets) {
    if (!entity) {
      throw new ArgumentNullException("entity");
    }
    
    if (entity.isAttached == false) {
      throw new BoltException("You can not raise events on entities which are not attached");
    }
    
    if (entity.isOwner == false) {
      throw new BoltException("You are not the owner of {0}, you can not raise this event", entity);
    }
    
    BoltGenericUnitScopedEvent evnt = Factory.NewEvent(((IFactory) BoltGenericUnitScopedEvent_Meta.Instance).TypeKey) as BoltGenericUnitScopedEvent;
    evnt.Targets = (Byte)targets;
    evnt.TargetEntity = entity.Entity;
    evnt.Reliability = ReliabilityModes.Unreliable;
    return evnt;
  }
  
  static public BoltGenericUnitScopedEvent Create(BoltEntity entity) {
    // With no targets given, EntityTargets.OnlyOwner is used.
    return Create(entity, EntityTargets.OnlyOwner);
  }
  
  static public BoltGenericUnitScopedEvent Create(BoltEntity entity, EntityTargets targets) {
    // An entity that tests false under its bool conversion is rejected with ArgumentNullException
    // before the attachment and ownership checks run.
    if (!entity) {
      throw new ArgumentNullException("entity");
    }
    
    if (entity.isAttached == false) {
      throw new BoltException("You can not raise events on entities which are not attached");
    }
    
    // Only the owner may create the event; a non-owning peer gets a BoltException and nothing is
    // taken from the factory.
    if (entity.isOwner == false) {
      throw new BoltException("You are not the owner of {0}, you can not raise this event", entity);
    }
    
    BoltGenericUnitScopedEvent evnt = Factory.NewEvent(((IFactory) BoltGenericUnitScopedEvent_Meta.Instance).TypeKey) as BoltGenericUnitScopedEvent;
    // Targets are stored as the enum's byte value, and the event is bound to entity.Entity rather
    // than to the BoltEntity passed in.
    evnt.Targets = (Byte) targets;
    evnt.TargetEntity = entity.Entity;
    // Reliability is fixed to Unreliable on both the Create and Raise paths; no overload lets the
    // caller choose it.
    evnt.Reliability = ReliabilityModes.Unreliable;
    return evnt;
  }
  
}
