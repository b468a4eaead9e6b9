/*
 * Command exposing typed Input and Result children stored at object slots 1 and 2. Create takes a
 * pooled PlayerCommand from the factory and returns just its Input, so the caller fills input
 * without holding the command itself.
 */
using UnityEngine;
using Bolt;

/// <summary>
/// The auto generated runtime implementation of the PlayerCommand command.
/// </summary>
public class PlayerCommand : Command {
  
  public PlayerCommand() : base(PlayerCommand_Meta.Instance) {
  }
  
  public IPlayerCommandInput Input {
    get {
      return (PlayerCommandInput) Objects[OffsetObjects + 1];
    }
  }
  
  public IPlayerCommandResult Result {
    get {
      return (PlayerCommandResult) Objects[OffsetObjects + 2];
    }
  }
  
  public static IPlayerCommandInput Create() {
    return (Factory.NewCommand(((IFactory) PlayerCommand_Meta.Instance).TypeKey) as PlayerCommand).Input;
  }
  
}
