/*
 * Handles a player's request to get off their mount. Fire queues the command locally, and on the
 * master ExecuteMaster checks the mount and the mount's motion before switching the player into a
 * graceful dismount state through a world update. Every path answers with a Response carrying the
 * result code, including a caught exception.
 */
using UnityEngine;

namespace ylands {

  public class CmdDismount : ControlCommandBase<CmdDismount> {

    public class Response : CommandResponseBase<Response, CmdDismount, RC> {

    }

    public enum RC {
      INTERNAL_ERROR = -1,

      OK = 0,

      NOT_MOUNTED,
      CANT_DO_THAT_NOW,
    }

    public static void Fire() {
      var cmd = new CmdDismount ();

      IControlCommand.EnqueueLocal (cmd);
    }

    public override void ExecuteMaster(Player player) {
      var rc = RC.OK;
      try {

        var mount = player.GetMount();
        if (mount == null) {
          rc = RC.NOT_MOUNTED;
        } else if (mount.Motion.Type != MountMotionType.GROUNDED) {
          rc = RC.CANT_DO_THAT_NOW;
        } else {
          var newState = new GracefulDismountPlayerState() { MountId = mount.Animal.Uid };
          WuSetPlayerState.Fire(player, newState);
        }
    } catch (System.Exception e) {
        rc = RC.INTERNAL_ERROR;
        Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
      }

      Response.Fire(this, rc);
    }
  }

}
