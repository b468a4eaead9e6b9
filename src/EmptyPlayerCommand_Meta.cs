/*
 * Holds the one-time type description and the object pool for EmptyPlayerCommand. The static
 * constructor builds the singleton and runs InitMeta, which records counts and copies the Input
 * and Result metas' properties. It then calls the base setup and only afterwards creates the pool
 * that IFactory.Create and Return use. InitObject builds the Input and Result children at object
 * slots 1 and 2.
 */
using System;
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated metamodel of the EmptyPlayerCommand command.
/// </summary>
internal class EmptyPlayerCommand_Meta : Command_Meta, ICommandFactory {
  
  // the singleton instance of this instance
  internal static EmptyPlayerCommand_Meta Instance;
  
  // internal, pooled factory for the commands
  internal ObjectPool<EmptyPlayerCommand> _pool;
  
  // static constructor will initialize singleton
  static EmptyPlayerCommand_Meta() {
    // Instance is assigned before InitMeta runs, so it is already non-null while initialization
    // proceeds.
    Instance = new EmptyPlayerCommand_Meta();
    Instance.InitMeta();
  }
  
  
  public EmptyPlayerCommand_Meta() {
  }
  
  TypeId IFactory.TypeId {
    get {
      return TypeId;
    }
  }
  
  UniqueId IFactory.TypeKey {
    get {
      return new UniqueId((Byte) 171, (Byte) 82, (Byte) 235, (Byte) 215, (Byte) 39, (Byte) 116, (Byte) 3, (Byte) 72, (Byte) 162, (Byte) 195, (Byte) 38, (Byte) 228, (Byte) 109, (Byte) 70, (Byte) 98, (Byte) 209);
    }
  }

  Type IFactory.TypeObject {
    get {
      return typeof(EmptyPlayerCommand);
    }
  }
  
  internal override void InitObject(NetworkObj obj, NetworkObj_Meta.Offsets offsets) {
    EmptyPlayerCommandInput _1_Input = new EmptyPlayerCommandInput();
    _1_Input.Init("Input", obj.Root, new NetworkObj_Meta.Offsets(offsets.OffsetProperties, offsets.OffsetStorage, offsets.OffsetObjects + 1));
    EmptyPlayerCommandResult _2_Result = new EmptyPlayerCommandResult();
    // Each child keeps the parent's property and storage offsets and shifts only the object
    // offset, by 1 for Input and 2 for Result, matching the slots EmptyPlayerCommand casts from.
    _2_Result.Init("Result", obj.Root, new NetworkObj_Meta.Offsets(offsets.OffsetProperties, offsets.OffsetStorage, offsets.OffsetObjects + 2));
  }
  
  internal override void InitMeta() {
    // initialize meta variables
    TypeId = new Bolt.TypeId(2);
    CountStorage = 0;
    CountObjects = 3;
    CountProperties = 0;
    Properties = new Bolt.NetworkPropertyInfo[0];
    
    SmoothFrames = 0;
    CompressZeroValues = false;
    CopyProperties(0, 1, EmptyPlayerCommandInput_Meta.Instance, "Input", -1);
    CopyProperties(0, 2, EmptyPlayerCommandResult_Meta.Instance, "Result", -1);
    
    base.InitMeta();
    _pool = new ObjectPool<EmptyPlayerCommand>();
  }
  
  object IFactory.Create() {
    return _pool.Get();
  }
  
  void IFactory.Return(object objToReturn) {
    _pool.Return(objToReturn as EmptyPlayerCommand);
  }
  
}
