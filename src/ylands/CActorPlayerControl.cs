/*
 * Tracks the unit the local player controls and turns frame input into movement instructions.
 * Initialize subscribes to player changes and Teardown unsubscribes. Each change stores the new
 * player and disables the component when there is none. ProcessInputIntoMovementInstructions
 * merges the controller's movement flags with camera-derived flags and adds the active camera's
 * pitch and yaw.
 */
using System;
using UnityEngine;

namespace ylands
{
	public class CActorPlayerControl : CSystemComponentBase<CActorPlayerControl>
	{
		public Unit ControlledUnit { get; private set; }

		protected override void Initialize()
		{
			LocalCallbacks.OnPlayerChange += this.OnPlayerChange;
		}

		protected override void Teardown()
		{
			LocalCallbacks.OnPlayerChange -= this.OnPlayerChange;
		}

		private void OnPlayerChange(Player oldPlayer, Player newPlayer)
		{
			this.ControlledUnit = newPlayer;
			this.enabled = (newPlayer != null);
		}

		public MovementInstructions ProcessInputIntoMovementInstructions(FrameInput input, bool bMove)
		{
			MovementFlag movementFlag = MovementFlag.NONE;
			// Controller flags are read when a move is requested, autorun is on, or the used
			// vehicle's lingering timer is still pending. Otherwise only camera flags apply.
			if (bMove || CSingleton<CControls>.Instance.ActiveController.Autorun || (g.Player.UsedVehicle != null && g.Player.UsedVehicle.VehicleControls.LingeringTimer.IsPending()))
			{
				// The autorun toggle reacts only when the input reports FirstTime.
				if (input.FirstTime && input.EvtDown(ActionTrigger.TOGGLE_AUTORUN))
				{
					CSingleton<CControls>.Instance.ActiveController.Autorun = !CSingleton<CControls>.Instance.ActiveController.Autorun;
				}
				// With the free camera active, the controller is queried as if no move were
				// requested.
				if (g.CameraMgr.activeCamera == g.CameraMgr.FreeCam)
				{
					bMove = false;
				}
				movementFlag = CSingleton<CControls>.Instance.ActiveController.GetMovementFlags(input, bMove);
				movementFlag |= CActorPlayerControl.GetCameraTypeFlags();
			}
			else
			{
				movementFlag |= CActorPlayerControl.GetCameraTypeFlags();
			}
			Vector3 eulerAngles = g.CameraMgr.activeCameraTr.eulerAngles;
			return new MovementInstructions
			{
				Flags = movementFlag,
				CameraPitch_eulerX = eulerAngles.x,
				CameraYaw_eulerY = eulerAngles.y
			};
		}

		private static MovementFlag GetCameraTypeFlags()
		{
			MovementFlag movementFlag = MovementFlag.NONE;
			// Zelda and FPS cameras each add their own flag. Free rotation or a Free camera adds
			// the fixed-frame flag on top, so two flags can combine.
			if (g.CameraMgr.activeCameraType == CCameraManager.ECameraType.Zelda)
			{
				movementFlag |= MovementFlag.ALIGN_FACING_SLOWLY;
			}
			else if (g.CameraMgr.activeCameraType == CCameraManager.ECameraType.FPS)
			{
				movementFlag |= MovementFlag.IS_FPS_CAMERA;
			}
			if (g.CameraMgr.activeCamera.IsFreeRotation() || g.CameraMgr.activeCamera.GetCameraType() == CCameraManager.ECameraType.Free)
			{
				movementFlag |= MovementFlag.MOVE_RELATIVE_TO_FIXED_FRAME;
			}
			return movementFlag;
		}
	}
}
