using UnityEngine;
using ylands.mp;

namespace ylands {
    //
    // Similar to CharacterControls class but specialized to have rudimentary steering with 3rd person camera. Would be nice
    // in the future to provide functionality for 1st person too, although much less possible, you would spin on the spot.
    //
    public class HorseControls {
        /// <summary>
        /// Not read by any code in this class.
        /// </summary>
        private const float kDoubleTapWindow = 0.3f;
        /// <summary>
        /// Seconds that FORWARD keeps being sent after the forward key is released, giving a
        /// gradual slowdown instead of an instant stop.
        /// </summary>
        private const float kLingeringForwardTime = 2.5f;
        
        private IDiscreteControls _dicreteControls;
        private UnstoppablePassiveTimer _lingeringForward = new UnstoppablePassiveTimer();
        // Forward key release detection
        private bool _lingeringForwardActiveLast;
        // Prevents moving backwards after stopping from held back key down
        private bool _backKeyUpBeforeRegister;
        

        public
        HorseControls( IDiscreteControls dicreteControls ) {
            _dicreteControls = dicreteControls;
        }

        public bool Active { get; set; }
        public bool Autorun { get; private set; }

        public MovementFlag
        InputToMovementFlags( FrameInput input ) {
            if( input.EvtDown( ActionTrigger.TOGGLE_AUTORUN ) ) {
                Autorun = !Autorun;
                // Pressing autorun toggle off should remove the lingering-forward continuation
                if(!Autorun) {
                    // Turning autorun off starts a fresh linger, so the horse coasts and slows
                    // down instead of stopping at once.
                    LingerForward(true);
                }
            }
            
            var mount = g.Player.GetMount();
            if(Autorun)
                return ModeAutorun(input, mount);
            return ModeDefault(input, mount);
        }

        private void
        ModeCommon(FrameInput input, MountModule mount, ref MovementFlag flags) {
             if( _dicreteControls.MoveBackEnd( input ) )
                _backKeyUpBeforeRegister = false;
                
            if( _dicreteControls.MoveLeft( input ) )
                flags |= MovementFlag.LEFT;

            if( _dicreteControls.MoveRight( input ) )
                flags |= MovementFlag.RIGHT;

            // While autorun or a linger is active, FORWARD is forced and BACK is blocked, so the
            // two can never be sent together.
            bool lingeringForward = Autorun || _lingeringForward.IsPending();
            if( _dicreteControls.MoveForward( input ) || lingeringForward)
                flags |= MovementFlag.FORWARD;

            if( _dicreteControls.MoveBack( input ) && !lingeringForward && !_backKeyUpBeforeRegister )
                flags |= MovementFlag.BACK;

            if( input.EvtDown( ActionTrigger.JUMP ) )
                flags |= MovementFlag.JUMP;

            if( _dicreteControls.BreakMount( input ) ) {
                var facing = mount.Animal.FacingRelativeTravelVelocity;
                // Braking only counts while moving forward faster than 0.1 in the facing-relative
                // frame; at rest or while reversing the key does nothing here.
                if( facing.y > 0.1 ) {
                    Autorun = false;
                    
                    _lingeringForward.Stop();
                    _lingeringForwardActiveLast = false;
                    flags |= MovementFlag.IMMEDIATE_STOP;
                    _backKeyUpBeforeRegister = true;
                }
            }
        }
        private MovementFlag
        ModeAutorun( FrameInput input, MountModule mount ) {
            var flags = MovementFlag.NONE;
            // The third argument is true here and false in the default mode.
            if( _dicreteControls.MoveMountSlower( input, mount, true ) )
                flags |= MovementFlag.MOUNT_SLOWER;

            if( _dicreteControls.MoveMountFaster( input, mount, true ) )
                flags |= MovementFlag.MOUNT_FASTER;
            ModeCommon(input, mount, ref flags);
            return flags;
        }
        
        private void LingerForward(bool enabled) {
            if(enabled) {
                _lingeringForward.Start(kLingeringForwardTime);
                _lingeringForwardActiveLast = true;

            }else {
                _lingeringForward.Stop();
                _lingeringForwardActiveLast = false;
            }
        }
        
        private MovementFlag
        ModeDefault( FrameInput input, MountModule mount ) {
            var flags = MovementFlag.NONE;

            if( _dicreteControls.MoveMountFaster( input, mount, false ) && !Autorun ) {
                flags |= MovementFlag.MOUNT_FASTER;
            }

            // Disables MOUNT_SLOWER activation with hold AND to < skip the immediate stop
            // press when pressing backwards after a stop
            if( _dicreteControls.MoveMountSlower( input, mount, false ) && !_dicreteControls.BreakMount( input ))
                flags |= MovementFlag.MOUNT_SLOWER;

            // The end of valid forwards controls, which then initiates the lingering debounce behaviour of some extra cycles with FORWARD set.
            // This allows the "quick slowdown" slight acceleration currently used.
            if(_dicreteControls.MoveForwardEnd(input)) {
                LingerForward(true);
            }
            
            ModeCommon(input, mount, ref flags);
            
            // Did this cycle remove the controls from the character and is the default lingering behaviour active?
            if(!_dicreteControls.MoveForward(input) && _lingeringForwardActiveLast)
                // Lingering does not need to be canceled here because it will evolve into controlled slowdown by itself, so just queue the slowdown.
                // ...Needs to be checked if the move speed is at minimum, consecutive queues make undesirable instant speed doublings
                if(!_lingeringForward.IsPending()) {
                    flags |= MovementFlag.MOUNT_SLOWER;
                
                    // Prolonged deceleration. To skip the long slowdown we can check if the target speed is exactly at walking pace
                    LingerForward(mount.Motion.SpeedCategoryIndex > 0);
                }
            
            // Forward stays set for the whole linger, whatever the keys did this frame.
            if(_lingeringForward.IsPending()) {
                // Remove split second bajada which interrupted lingering movement
                if((flags & MovementFlag.FORWARD) == 0)
                    flags &= ~MovementFlag.FORWARD;
                
                flags |= MovementFlag.FORWARD;
            }
            
            return flags;
        }
    }
}
