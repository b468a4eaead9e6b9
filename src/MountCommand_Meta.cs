using System;
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated metamodel of the MountCommand command.
/// </summary>
internal class MountCommand_Meta : Command_Meta, ICommandFactory {
  
  // the singleton instance of this instance
  internal static MountCommand_Meta Instance;
  
  // internal, pooled factory for the commands
  internal ObjectPool<MountCommand> _pool;
  
  // static constructor will initialize singleton
  static MountCommand_Meta() {
    Instance = new MountCommand_Meta();
    Instance.InitMeta();
  }
  
  
  public MountCommand_Meta() {
  }
  
  TypeId IFactory.TypeId {
    get {
      return TypeId;
    }
  }
  
  UniqueId IFactory.TypeKey {
    get {
      return new UniqueId(165, 77, 202, 24, 37, 48, 187, 29, 109, 19, 44, 222, 214, 35, 123, 46);
    }
  }

  Type IFactory.TypeObject {
    get {
      return typeof(MountCommand);
    }
  }
  
  internal override void InitObject(NetworkObj obj, NetworkObj_Meta.Offsets offsets) {
    MountCommandInput _1_Input = new MountCommandInput();
    _1_Input.Init("Input", obj.Root, new NetworkObj_Meta.Offsets(offsets.OffsetProperties, offsets.OffsetStorage, offsets.OffsetObjects + 1));
    MountCommandResult _2_Result = new MountCommandResult();
    _2_Result.Init("Result", obj.Root, new NetworkObj_Meta.Offsets(offsets.OffsetProperties, offsets.OffsetStorage, offsets.OffsetObjects + 2));
  }
  
  internal override void InitMeta() {
    // initialize meta variables
    TypeId = new Bolt.TypeId(3);
    // The storage slots and properties are those of the result; the input has none.
    CountStorage = 6;
    CountObjects = 3;
    CountProperties = 6;
    Properties = new Bolt.NetworkPropertyInfo[6];
    
    SmoothFrames = 2;
    CompressZeroValues = false;
    CopyProperties(0, 1, MountCommandInput_Meta.Instance, "Input", -1);
    CopyProperties(0, 2, MountCommandResult_Meta.Instance, "Result", -1);
    
    base.InitMeta();
    _pool = new ObjectPool<MountCommand>();
  }
  
  object IFactory.Create() {
    return _pool.Get();
  }
  
  void IFactory.Return(object objToReturn) {
    _pool.Return(objToReturn as MountCommand);
  }
  
}
