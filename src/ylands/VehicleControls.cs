/*
 * Base vehicle input mapping: both mapping methods return MovementFlag.NONE, and StopControlling
 * switches off autorun on the active controller. Subclasses override the mapping.
 */
using ylands;

namespace ylands {
	public class VehicleControls
	{
		public float LingeringTime { get; set; }
		public UnstoppablePassiveTimer LingeringTimer = new UnstoppablePassiveTimer();

		//===============================================================================================
		public virtual MovementFlag InputToMovementFlags(FrameInput input, IDiscreteControls discreteControls)
		{
			return MovementFlag.NONE;
		}

		public virtual void StopControlling()
		{
			StopAutorun();
		}

		internal void StopAutorun()
		{
            CSingleton<CControls>.Instance.ActiveController.Autorun = false;
		}

		// unused for new controls: ;_;
		public virtual MovementFlag InputToMovementFlagsWithGUI()
		{
			return MovementFlag.NONE;
		}
    }
}
