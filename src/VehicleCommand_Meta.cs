using System;
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated metamodel of the VehicleCommand command.
/// </summary>
internal class VehicleCommand_Meta : Command_Meta, ICommandFactory {
  
  // the singleton instance of this instance
  internal static VehicleCommand_Meta Instance;
  
  // internal, pooled factory for the commands
  internal ObjectPool<VehicleCommand> _pool;
  
  // static constructor will initialize singleton
  static VehicleCommand_Meta() {
    Instance = new VehicleCommand_Meta();
    Instance.InitMeta();
  }
  
  
  public VehicleCommand_Meta() {
  }
  
  TypeId IFactory.TypeId {
    get {
      return TypeId;
    }
  }
  
  UniqueId IFactory.TypeKey {
    get {
      return new UniqueId(217, 30, 63, 114, 31, 203, 25, 113, 23, 68, 148, 214, 73, 60, 157, 92);
    }
  }

  Type IFactory.TypeObject {
    get {
      return typeof(VehicleCommand);
    }
  }
  
  internal override void InitObject(NetworkObj obj, NetworkObj_Meta.Offsets offsets) {
    VehicleCommandInput _1_Input = new VehicleCommandInput();
    _1_Input.Init("Input", obj.Root, new NetworkObj_Meta.Offsets(offsets.OffsetProperties, offsets.OffsetStorage, offsets.OffsetObjects + 1));
    VehicleCommandResult _2_Result = new VehicleCommandResult();
    _2_Result.Init("Result", obj.Root, new NetworkObj_Meta.Offsets(offsets.OffsetProperties, offsets.OffsetStorage, offsets.OffsetObjects + 2));
  }
  
  internal override void InitMeta() {
    // initialize meta variables
    TypeId = new Bolt.TypeId(4);
    // The storage slots and properties are those of the result; the input has none.
    CountStorage = 4;
    CountObjects = 3;
    CountProperties = 4;
    Properties = new Bolt.NetworkPropertyInfo[4];
    
    SmoothFrames = 2;
    CompressZeroValues = false;
    CopyProperties(0, 1, VehicleCommandInput_Meta.Instance, "Input", -1);
    CopyProperties(0, 2, VehicleCommandResult_Meta.Instance, "Result", -1);
    
    base.InitMeta();
    _pool = new ObjectPool<VehicleCommand>();
  }
  
  object IFactory.Create() {
    return _pool.Get();
  }
  
  void IFactory.Return(object objToReturn) {
    _pool.Return(objToReturn as VehicleCommand);
  }
  
}
