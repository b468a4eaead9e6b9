/*
 * Command whose Input and Result are child objects at object slots 1 and 2 past OffsetObjects, the
 * slots its meta initializes. Create takes a pooled command from the factory and returns only its
 * Input for the caller to fill.
 */
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated runtime implementation of the EmptyPlayerCommand command.
/// </summary>
public class EmptyPlayerCommand : Command {
  
  public EmptyPlayerCommand() : base(EmptyPlayerCommand_Meta.Instance) {
  }
  
  public IEmptyPlayerCommandInput Input {
    get {
      return (EmptyPlayerCommandInput) Objects[OffsetObjects + 1];
    }
  }
  
  public IEmptyPlayerCommandResult Result {
    get {
      return (EmptyPlayerCommandResult) Objects[OffsetObjects + 2];
    }
  }
  
  public static IEmptyPlayerCommandInput Create() {
    return (Factory.NewCommand(((IFactory) EmptyPlayerCommand_Meta.Instance).TypeKey) as EmptyPlayerCommand).Input;
  }
  
}
