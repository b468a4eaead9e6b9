/*
 * A Bolt command that exposes its input and result as the objects at slots 1 and 2 past its
 * offset. Create takes a new command from the factory and returns its input.
 */
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated runtime implementation of the MountCommand command.
/// </summary>
public class MountCommand : Command {
  
  public MountCommand() : base(MountCommand_Meta.Instance) {
  }
  
  public IMountCommandInput Input {
    get {
      return (MountCommandInput) Objects[OffsetObjects + 1];
    }
  }
  
  public IMountCommandResult Result {
    get {
      return (MountCommandResult) Objects[OffsetObjects + 2];
    }
  }
  
  public static IMountCommandInput Create() {
    return (Factory.NewCommand(((IFactory) MountCommand_Meta.Instance).TypeKey) as MountCommand).Input;
  }
  
}
