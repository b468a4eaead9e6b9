/*
 * Exposes a networked vehicle command's input and result, which are stored at object slots one and
 * two past the command's offset.
 */
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated runtime implementation of the VehicleCommand command.
/// </summary>
public class VehicleCommand : Command {
  
  public VehicleCommand() : base(VehicleCommand_Meta.Instance) {
  }
  
  public IVehicleCommandInput Input {
    get {
      return (VehicleCommandInput) Objects[OffsetObjects + 1];
    }
  }
  
  public IVehicleCommandResult Result {
    get {
      return (VehicleCommandResult) Objects[OffsetObjects + 2];
    }
  }
  
  public static IVehicleCommandInput Create() {
    // Callers receive only the new command's input, and Factory builds the command from the
    // metamodel's type key.
    return (Factory.NewCommand(((IFactory) VehicleCommand_Meta.Instance).TypeKey) as VehicleCommand).Input;
  }
  
}
