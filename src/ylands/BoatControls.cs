/*
 * Turn frame input into MovementFlag sets for a boat's driver. Sail boats step the sail level with
 * discrete forward and back presses, and the active controller's Autorun flag marks sailing.
 * Propelled boats use held keys with an autorun toggle. Both start the LingeringTimer when thrust
 * input ends, and VEHICLE_INERTIA is reported while it runs.
 */
using UnityEngine;

namespace ylands
{
    public class BoatControls : VehicleControls {
        protected Boat _boat;
        protected bool _inputAccepted = false;

        public BoatControls(Boat boat) {
            _boat = boat;
        }

        /// <summary>
        /// Starting records the duration and resets the boat's ElapsedInertiaTime; disabling just
        /// stops the timer.
        /// </summary>
        protected void LingerForward(bool enabled, float lingeringTime = 0.1f) {
            if (enabled) {
                LingeringTimer.Start(lingeringTime);
                _boat.ElapsedInertiaTime = 0;
                LingeringTime = lingeringTime;
            } else {
                LingeringTimer.Stop();
            }
        }
    }
    
    public class SailBoatControls : BoatControls {
        public SailBoatControls(Boat boat) : base(boat) { }
        
        private const float LINGERING_TIME = 5f;

        /// <summary>
        /// A forward press turns autorun on, raises the sail level and cancels inertia. A back
        /// press lowers it, starts 5 s of inertia if autorun was on, then turns autorun off.
        /// Pressing both in one frame sends both MOUNT flags, and autorun ends off.
        /// </summary>
        public override MovementFlag InputToMovementFlags(FrameInput input, IDiscreteControls discreteControls) {
            MovementFlag flags = MovementFlag.NONE;
            if (discreteControls.MoveForwardDown(input)) {
                CSingleton<CControls>.Instance.ActiveController.Autorun = true;
                flags |= MovementFlag.MOUNT_FASTER;
                LingerForward(false);
            }

            if (discreteControls.MoveBackDown(input)) {
                if (CSingleton<CControls>.Instance.ActiveController.Autorun) {
                    LingerForward(true, LINGERING_TIME);
                }

                flags |= MovementFlag.MOUNT_SLOWER;
                CSingleton<CControls>.Instance.ActiveController.Autorun = false;
            }

            if (CSingleton<CControls>.Instance.ActiveController.Autorun) {
                flags |= MovementFlag.FORWARD;
            }

            if (discreteControls.MoveLeft(input)) {
                flags |= MovementFlag.LEFT;
            }

            if (discreteControls.MoveRight(input)) {
                flags |= MovementFlag.RIGHT;
            }

            if (LingeringTimer.IsPending()) {
                flags |= MovementFlag.VEHICLE_INERTIA;
            }

            return flags;
        }

        /// <summary>
        /// Reads no keys: only autorun and pending inertia produce flags.
        /// </summary>
        public override MovementFlag InputToMovementFlagsWithGUI() {
            MovementFlag flags = MovementFlag.NONE;

            if (CSingleton<CControls>.Instance.ActiveController.Autorun) {
                flags |= MovementFlag.FORWARD;
            }

            if (LingeringTimer.IsPending()) {
                flags |= MovementFlag.VEHICLE_INERTIA;
            }

            return flags;
        }
    }

    public class PropelledBoatControls : BoatControls {
        public PropelledBoatControls(Boat boat) : base(boat) { }
        
        private const float LINGERING_TIME = 3f;

        /// <summary>
        /// Forward outranks back, and either cancels autorun and inertia.
        /// </summary>
        public override MovementFlag InputToMovementFlags(FrameInput input, IDiscreteControls discreteControls) {
            MovementFlag flags = MovementFlag.NONE;
            if (discreteControls.MoveForward(input)) {
                flags |= MovementFlag.FORWARD;
                LingerForward(false);
                CSingleton<CControls>.Instance.ActiveController.Autorun = false;
                _inputAccepted = true;
            } else if (discreteControls.MoveBack(input)) {
                flags |= MovementFlag.BACK;
                LingerForward(false);
                CSingleton<CControls>.Instance.ActiveController.Autorun = false;
                _inputAccepted = true;
            } else if (_inputAccepted && !CSingleton<CControls>.Instance.ActiveController.Autorun) {
                LingerForward(true, LINGERING_TIME);
                _inputAccepted = false;
            }

            if (discreteControls.MoveLeft(input)) {
                flags |= MovementFlag.LEFT;
            } 
            
            if (discreteControls.MoveRight(input)) {
                flags |= MovementFlag.RIGHT;
            }

            if (input.EvtTap(ActionTrigger.TOGGLE_AUTORUN)) {
                CSingleton<CControls>.Instance.ActiveController.Autorun = 
                    !CSingleton<CControls>.Instance.ActiveController.Autorun;
            }
            

            // Autorun forces FORWARD and stops any inertia, so the two flags never come together
            // here.
            if (CSingleton<CControls>.Instance.ActiveController.Autorun) {
                flags |= MovementFlag.FORWARD;
                LingeringTimer.Stop();
            }

            if (LingeringTimer.IsPending()) {
                flags |= MovementFlag.VEHICLE_INERTIA;
            }
            return flags;
        }

        /// <summary>
        /// Reads no keys: autorun forces FORWARD and cancels inertia, else only a pending timer
        /// adds VEHICLE_INERTIA.
        /// </summary>
        public override MovementFlag InputToMovementFlagsWithGUI() {
            MovementFlag flags = MovementFlag.NONE;

            if (CSingleton<CControls>.Instance.ActiveController.Autorun) {
                flags |= MovementFlag.FORWARD;
                LingeringTimer.Stop();
            }

            if (LingeringTimer.IsPending()) {
                flags |= MovementFlag.VEHICLE_INERTIA;
            }
            return flags;
        }
    }
}
