/*
 * Sets up the PlayerCommand type once, in the static constructor, and pools its instances.
 * InitMeta records six properties and six storage values, sets SmoothFrames to 2 and pulls in the
 * Input and Result metas' properties at object slots 1 and 2. It then runs the base setup and
 * creates the pool that IFactory.Create and Return use.
 */
using System;
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated metamodel of the PlayerCommand command.
/// </summary>
internal class PlayerCommand_Meta : Command_Meta, ICommandFactory {
  
  // the singleton instance of this instance
  internal static PlayerCommand_Meta Instance;
  
  // internal, pooled factory for the commands
  internal ObjectPool<PlayerCommand> _pool;
  
  // static constructor will initialize singleton
  static PlayerCommand_Meta() {
    Instance = new PlayerCommand_Meta();
    Instance.InitMeta();
  }
  
  
  public PlayerCommand_Meta() {
  }
  
  TypeId IFactory.TypeId {
    get {
      return TypeId;
    }
  }
  
  UniqueId IFactory.TypeKey {
    get {
      return new UniqueId((Byte) 236, (Byte) 17, (Byte) 36, (Byte) 150, (Byte) 239, (Byte) 40, (Byte) 98, (Byte) 72, (Byte) 180, (Byte) 102, (Byte) 170, (Byte) 180, (Byte) 92, (Byte) 94, (Byte) 96, (Byte) 49);
    }
  }

  Type IFactory.TypeObject {
    get {
      return typeof(PlayerCommand);
    }
  }
  
  internal override void InitObject(NetworkObj obj, NetworkObj_Meta.Offsets offsets) {
    PlayerCommandInput _1_Input = new PlayerCommandInput();
    // The children share the parent's property and storage offsets and differ only by object
    // offset, 1 and 2, the indexes that PlayerCommand.Input and Result cast from.
    _1_Input.Init("Input", obj.Root, new NetworkObj_Meta.Offsets(offsets.OffsetProperties, offsets.OffsetStorage, offsets.OffsetObjects + 1));
    PlayerCommandResult _2_Result = new PlayerCommandResult();
    _2_Result.Init("Result", obj.Root, new NetworkObj_Meta.Offsets(offsets.OffsetProperties, offsets.OffsetStorage, offsets.OffsetObjects + 2));
  }
  
  internal override void InitMeta() {
    // initialize meta variables
    TypeId = new Bolt.TypeId(1);
    CountStorage = 6;
    CountObjects = 3;
    CountProperties = 6;
    // The array has room for six entries, yet no AddProperty call appears here; the two
    // CopyProperties calls below are this method's only property source.
    Properties = new Bolt.NetworkPropertyInfo[6];
    
    SmoothFrames = 2;
    CompressZeroValues = false;
    CopyProperties(0, 1, PlayerCommandInput_Meta.Instance, "Input", -1);
    CopyProperties(0, 2, PlayerCommandResult_Meta.Instance, "Result", -1);
    
    base.InitMeta();
    _pool = new ObjectPool<PlayerCommand>();
  }
  
  object IFactory.Create() {
    return _pool.Get();
  }
  
  void IFactory.Return(object objToReturn) {
    _pool.Return(objToReturn as PlayerCommand);
  }
  
}
