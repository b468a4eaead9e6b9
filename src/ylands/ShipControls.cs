/*
 * Turns player input into ship movement flags. Forward and back presses step a speed level from -2
 * to 2 and keep autorun on. While autorun is on, a level other than 0 keeps the ship going forward
 * or back. Reaching level 0 turns autorun off and starts a five-second linger, during which the
 * inertia flag is set.
 */
using UnityEngine;

namespace ylands
{
	public class ShipControls : BoatControls
	{
		/// <summary>
		/// Speed level, kept between -MOVEMENT_TYPE_MAX and MOVEMENT_TYPE_MAX and reset to 0 when
		/// control stops.
		/// </summary>
		private int forward;

		public ShipControls(Boat boat) : base(boat)
		{
		}

		public override MovementFlag InputToMovementFlags(FrameInput input, IDiscreteControls discreteControls)
		{
			MovementFlag movementFlag = MovementFlag.NONE;
			if (discreteControls.MoveForwardDown(input))
			{
				CSingleton<CControls>.Instance.ActiveController.Autorun = true;
				// A faster flag is sent only while the level can still rise. From 1 a press gives
				// the flag and level 2; a further press gives no flag and the level stays 2.
				if (forward != MOVEMENT_TYPE_MAX)
				{
					movementFlag |= MovementFlag.MOUNT_FASTER;
				}
				forward = Mathf.Min(MOVEMENT_TYPE_MAX, forward + 1);
			}
			if (discreteControls.MoveBackDown(input))
			{
				CSingleton<CControls>.Instance.ActiveController.Autorun = true;
				if (forward != -MOVEMENT_TYPE_MAX)
				{
					movementFlag |= MovementFlag.MOUNT_SLOWER;
				}
				forward = Mathf.Max(-MOVEMENT_TYPE_MAX, forward - 1);
			}
			if (CSingleton<CControls>.Instance.ActiveController.Autorun)
			{
				if (forward != 0)
				{
					movementFlag |= ((forward > 0) ? MovementFlag.FORWARD : MovementFlag.BACK);
					// Keeps a short 0.1 second linger running while the ship moves.
					LingerForward(false, 0.1f);
				}
				else if (forward == 0)
				{
					CSingleton<CControls>.Instance.ActiveController.Autorun = false;
					LingerForward(true, LINGERING_TIME);
				}
			}
			if (discreteControls.MoveLeft(input))
			{
				movementFlag |= MovementFlag.LEFT;
			}
			if (discreteControls.MoveRight(input))
			{
				movementFlag |= MovementFlag.RIGHT;
			}
			if (base.LingeringTimer.IsPending())
			{
				movementFlag |= MovementFlag.VEHICLE_INERTIA;
			}
			return movementFlag;
		}

		/// <summary>
		/// Reads only the stored level, with no key input, so GUI control keeps the set speed
		/// without changing it.
		/// </summary>
		public override MovementFlag InputToMovementFlagsWithGUI()
		{
			MovementFlag movementFlag = MovementFlag.NONE;
			if (CSingleton<CControls>.Instance.ActiveController.Autorun)
			{
				if (forward != 0)
				{
					movementFlag |= ((forward > 0) ? MovementFlag.FORWARD : MovementFlag.BACK);
				}
				else if (forward == 0)
				{
					CSingleton<CControls>.Instance.ActiveController.Autorun = false;
					LingerForward(true, LINGERING_TIME);
				}
			}
			if (base.LingeringTimer.IsPending())
			{
				movementFlag |= MovementFlag.VEHICLE_INERTIA;
			}
			return movementFlag;
		}

		/// <summary>
		/// Hides the base value with 5 seconds for ships.
		/// </summary>
		private new const float LINGERING_TIME = 5f;

		private const int MOVEMENT_TYPE_MAX = 2;

		public override void StopControlling()
		{
			forward = 0;
			CSingleton<CControls>.Instance.ActiveController.Autorun = false;
			base.StopControlling();
		}
	}
}
