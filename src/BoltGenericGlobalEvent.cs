/*
 * Builds global network events that carry one protocol-token payload, and only on the server. Each
 * public Create overload and each obsolete public Raise overload passes its arguments to the
 * private Create(byte, BoltConnection, ReliabilityModes). That method checks server status, takes
 * an instance from Factory.NewEvent by this event's meta type key, and sets its targets, target
 * connection and reliability. Payload reads and writes one value in Storage at this event's
 * OffsetStorage.
 */
using System;
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated runtime implementation of the BoltGenericGlobalEvent event.
/// </summary>
public class BoltGenericGlobalEvent : Event {
  
  public BoltGenericGlobalEvent() : base(BoltGenericGlobalEvent_Meta.Instance) {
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
  static BoltGenericGlobalEvent Raise(byte targets, BoltConnection connection, ReliabilityModes reliability) {
    if (BoltCore.isServer == false) {
      throw new BoltException("You are not the server of, you can not raise this event");
    }
    
    BoltGenericGlobalEvent evnt = Factory.NewEvent(((IFactory) BoltGenericGlobalEvent_Meta.Instance).TypeKey) as BoltGenericGlobalEvent;
    evnt.Targets = targets;
    evnt.TargetConnection = connection;
    evnt.Reliability = reliability;
    return evnt;
  }
  
  [Obsolete("This method is obsolete, use 'Create' instead")]
  public static BoltGenericGlobalEvent Raise(GlobalTargets targets) {
    // The obsolete public overloads only forward to Create, so they follow the same server-only
    // rule and the same ReliableOrdered default.
    return Create((byte) targets, null, ReliabilityModes.ReliableOrdered);
  }
  
  [Obsolete("This method is obsolete, use 'Create' instead")]
  public static BoltGenericGlobalEvent Raise(GlobalTargets targets, ReliabilityModes reliability) {
    return Create((byte) targets, null, reliability);
  }
  
  [Obsolete("This method is obsolete, use 'Create' instead")]
  public static BoltGenericGlobalEvent Raise(BoltConnection connection) {
    return Create((byte) 10, connection, ReliabilityModes.ReliableOrdered);
  }
  
  [Obsolete("This method is obsolete, use 'Create' instead")]
  public static BoltGenericGlobalEvent Raise(BoltConnection connection, ReliabilityModes reliability) {
    return Create((byte) 10, connection, reliability);
  }
  
  [Obsolete("This method is obsolete, use 'Create' instead")]
  public static BoltGenericGlobalEvent Raise() {
    return Create((byte) 2, null, ReliabilityModes.ReliableOrdered);
  }
  
  [Obsolete("This method is obsolete, use 'Create' instead")]
  public static BoltGenericGlobalEvent Raise(ReliabilityModes reliability) {
    return Create((byte) 2, null, reliability);
  }
  
  /// <summary>
  /// Core builder behind every public overload: targets is the raw byte, connection is null for the
  /// GlobalTargets and no-argument overloads, and reliability is stored unchanged.
  /// </summary>
  static BoltGenericGlobalEvent Create(byte targets, BoltConnection connection, ReliabilityModes reliability) {
    // Checked first, so on a client a BoltException is thrown before Factory.NewEvent runs and no
    // event instance is taken.
    if (BoltCore.isServer == false) {
      throw new BoltException("You are not the server of, you can not raise this event");
    }
    
    // Factory.NewEvent finds the event by the meta's type key. If it returns some other type, the
    // as-cast yields null and the next assignment throws a NullReferenceException.
    BoltGenericGlobalEvent evnt = Factory.NewEvent(((IFactory) BoltGenericGlobalEvent_Meta.Instance).TypeKey) as BoltGenericGlobalEvent;
    evnt.Targets = targets;
    evnt.TargetConnection = connection;
    evnt.Reliability = reliability;
    return evnt;
  }
  
  /// <summary>
  /// The GlobalTargets value is cast straight to the targets byte, no connection is set and
  /// reliability defaults to ReliableOrdered.
  /// </summary>
  public static BoltGenericGlobalEvent Create(GlobalTargets targets) {
    return Create((byte) targets, null, ReliabilityModes.ReliableOrdered);
  }
  
  public static BoltGenericGlobalEvent Create(GlobalTargets targets, ReliabilityModes reliability) {
    return Create((byte) targets, null, reliability);
  }
  
  public static BoltGenericGlobalEvent Create(BoltConnection connection) {
    // A single connection is paired with the fixed targets byte 10, and reliability defaults to
    // ReliableOrdered.
    return Create((byte) 10, connection, ReliabilityModes.ReliableOrdered);
  }
  
  public static BoltGenericGlobalEvent Create(BoltConnection connection, ReliabilityModes reliability) {
    return Create((byte) 10, connection, reliability);
  }
  
  public static BoltGenericGlobalEvent Create() {
    // With no target argument the targets byte is the fixed value 2 and no connection is set.
    return Create((byte) 2, null, ReliabilityModes.ReliableOrdered);
  }
  
  public static BoltGenericGlobalEvent Create(ReliabilityModes reliability) {
    return Create((byte) 2, null, reliability);
  }
  
}
