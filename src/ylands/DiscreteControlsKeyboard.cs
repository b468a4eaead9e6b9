
/*
 * Maps each discrete movement query straight onto the MOVE_* bindings in FrameInput, which already
 * supplies states and press, release, tap and double-tap events, so InitFrame has nothing to do.
 */
namespace ylands
{
    public class DiscreteControlsKeyboard : IDiscreteControls
    {
        public DiscreteControlsKeyboard()
        {
        }

        public bool MoveLeft(FrameInput input)
        {
            return input.GetState(ActionTrigger.MOVE_LEFT);
        }

        public bool MoveRight(FrameInput input)
        {
            return input.GetState(ActionTrigger.MOVE_RIGHT);
        }

        public bool MoveForward(FrameInput input)
        {
            return input.GetState(ActionTrigger.MOVE_FORWARD);
        }

        public bool MoveForwardDown(FrameInput input)
        {
            return input.EvtDown(ActionTrigger.MOVE_FORWARD);
        }

        public bool MoveForwardEnd(FrameInput input)
        {
            return input.EvtUp(ActionTrigger.MOVE_FORWARD);
        }

        public bool MoveBack(FrameInput input)
        {
            return input.GetState(ActionTrigger.MOVE_BACK);
        }

        public bool MoveBackDown(FrameInput input)
        {
            return input.EvtDown(ActionTrigger.MOVE_BACK);
        }

        public bool MoveBackEnd(FrameInput input)
        {
            return input.EvtUp(ActionTrigger.MOVE_BACK);
        }

        public void InitFrame(FrameInput input)
        {
        }

        /// <summary>
        /// With autorun on, a single forward tap speeds the mount up; otherwise a double tap is
        /// needed.
        /// </summary>
        public bool MoveMountFaster(FrameInput input, MountModule mount, bool autorun)
        {
            if (autorun)
            {
                return input.EvtTap(ActionTrigger.MOVE_FORWARD);
            }
            else
            {
                return input.EvtDoubleTap(ActionTrigger.MOVE_FORWARD);
            }
        }

        /// <summary>
        /// Slowing with a back tap works only while autorunning; without autorun this always
        /// returns false.
        /// </summary>
        public bool MoveMountSlower(FrameInput input, MountModule mount, bool autorun)
        {
            return autorun && input.EvtTap(ActionTrigger.MOVE_BACK);
        }

        /// <summary>
        /// Breaks on a MOVE_BACK press event, whether or not autorun is on.
        /// </summary>
        public bool BreakMount(FrameInput input)
        {
            return input.EvtPress(ActionTrigger.MOVE_BACK);
        }
    }
}
