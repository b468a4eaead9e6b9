/*
 * Drives a mount's networked motion through Bolt commands. Attached resolves the MountModule
 * either at once or through a callback when the entity arrives on a client, and until then every
 * simulation step does nothing. When the local player rides, SimulateController turns collected
 * frame input into movement instructions. Otherwise it submits a command that carries only the
 * rider's aim. ExecuteCommand moves the mount with MountMotor and records the resulting state, and
 * it applies server corrections when Bolt resets state. Update feeds the animators and the loyalty
 * timer, and LateUpdate pins the rider to the rider bone.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ylands.mp;

namespace ylands.mp {

    public class MountController : Bolt.EntityEventListener<IHorseState> {
        private MountModule _mount;
        private Animator _animator;
        private int _lastFrameProcessed;
        /// <summary>
        /// Frame inputs collected for this mount. They are registered with CFrameInputCollector
        /// only while _inputQueueInstalled is true.
        /// </summary>
        private Queue<FrameInput> _input = new Queue<FrameInput>();
        private bool _inputQueueInstalled;
            
        public
        MountController() {
        }

        public override void
        Attached() {
            CharacterController cc = GetComponent<CharacterController>();
            // Keeps the collider's height offset but zeroes its x and z, centring it horizontally.
            cc.center = new Vector3(0f, cc.center.y, 0f);
            _animator = gameObject.GetComponentInChildren<Animator>();
            // The mount's unit is handed over now, or once it arrives on a client.
            Yuid id = ((SpawnPayloadToken)entity.attachToken).EntityId;
            Unit unit = g.World.GetEntity( id ) as Unit;
            if( unit != null )
                OnUnitAssigned( unit );
            else
                ClientAwaitEntityArrival.AddUnitCallback( id, OnUnitAssigned );
        }

        private void
        OnUnitAssigned( Unit unit ) {
            _mount = unit.GetModule<MountModule>();
        }

        public override void
        SimulateOwner() {
            // The owner steps the mount only while a valid rider id is set.
            if( _mount != null )
                if( _mount.RiderId.IsValid )
                    _mount.SimulateOwnerWhileMounted();
        }

        public override void
        ControlGained() {
        }

        public override void
        ControlLost() {
            InstallInputQueue( false );
        }
        private void InstallInputQueue( bool install ) {
            // Idempotent: SimulateController calls this with true every tick, but only the first
            // call registers the queue. ControlLost removes it once.
            if( install == _inputQueueInstalled )
                return;

            if( install )
                CFrameInputCollector.Instance.AddInputQueue( _input );
            else
                CFrameInputCollector.Instance.RemoveInputQueue( _input );
            _inputQueueInstalled = install;
        }
        
        public override void
        SimulateController() {
            if( !g.IsGameReady || _mount == null )
                return;
            
            // If we ride this mount, take local input, otherwise just update the commands
            if( _mount.Rider != null && _mount.Rider.IsLocal ) {
                InstallInputQueue(true);
                SimulateLocalController();
            } 
               else {
                // Even without a local rider, a command is queued each step. Its aim angles come
                // from the rider when there is one and stay default otherwise.
                CmdOnlyMotion cmd = new CmdOnlyMotion();
                if( _mount.Rider != null ) {
                    cmd.MovementInput.CameraPitch_eulerX = _mount.Rider.AimPitch_X;
                    cmd.MovementInput.CameraYaw_eulerY = _mount.Rider.AimYaw_Y;
                }
                SubmitCommand( cmd );
            }
                
        }

        private void
        SimulateLocalController() {
            FrameInput fi = CFrameInputCollector.GetNextInput( _input, ref _lastFrameProcessed );
            // No new frame input means no command is submitted this tick.
            if( fi == null )
                return;

            CmdOnlyMotion cmd = new CmdOnlyMotion();

            var input = new MovementInstructions();
            input = g.ActorControl.ProcessInputIntoMovementInstructions(fi, PlayerController.bProcessLocalActorPlayerControlHack);
            input.WaveSimulationTime = fi.WaveSimTime;

            cmd.MovementInput = input;

            SubmitCommand(cmd);

        }
        
        private void
        SubmitCommand( IControlCommand inputCommand ) {
            // Every command is stamped with the current frame and, when there is a rider, with the
            // rider as issuer, then wrapped as a MountCommand token.
            inputCommand.FrameOfIssue = Time.frameCount;
            if( _mount.Rider != null )
                inputCommand.Issuer = _mount.Rider;
            IMountCommandInput cmdInput = MountCommand.Create();
            cmdInput.Token = (Bolt.IProtocolToken)inputCommand;
            entity.QueueInput( cmdInput );
        }

        public override void
        ExecuteCommand( Bolt.Command cmd, bool resetState ) {
            MountCommand c = cmd as MountCommand;

            // On a correction the stored result is applied and no movement is simulated.
            if( resetState ) {
                // We got a correction from the server, apply it
                ApplyCommandResult( _mount, c.Result );
                return;
            }

            // Captures the state before the move. If the master rejects the position below, this
            // pre-move state is what gets restored.
            FillCommandResult( c.Result, _mount, _mount.Entity );

            var input = c.Input.Token as CmdOnlyMotion;
            
            try {
                // Exceptions from the move are logged and swallowed, so the result is still filled
                // in afterwards.
                MountMotor.Move( _mount, input.MovementInput, input.MovementInput.TimeDelta, c.IsFirstExecution);
            } catch(Exception e) {
                Debug.LogError("Exception in ExecutePlayerCommand.Move");
                Debug.LogException(e);
            }

            // Immediately set the last input to the player state so it matches on next frames
            if ( c.IsFirstExecution  && _mount.Rider != null) {
                var player = _mount.Rider;
                // Without a BoltScript, a null state is passed on.
                var stateScript = player.BoltScript ? player.BoltScript.GetState<IPlayerState>() : null;
                PlayerController.SetAimVectorFromInput( ref input.MovementInput, _mount.Rider, stateScript );
            }
            
            if( g.IsMaster ) {
                bool validPosition = true;
                try {
                    // An exception here leaves validPosition true, so the move stands.
                    validPosition = PlayerController.IsValidPosition( _mount.Entity, c.Result.Position, true );
                } catch( Exception e ) {
                    Debug.LogError( "Exception in ExecutePlayerCommand.ClampPosition" );
                    Debug.LogException( e );
                }
                if( !validPosition ) {
                    // The result still holds the pre-move state, so applying it puts the mount
                    // back, and the post-move fill below is skipped.
                    ApplyCommandResult( _mount, c.Result );
                    return;
                }
            }
            // Overwrites the pre-move capture with the state after the move.
            FillCommandResult( c.Result, _mount, _mount.Entity );
        }

        private static void FillCommandResult(IMountCommandResult result, MountModule mount, Entity entity) {
            result.Position = mount.Animal.Transform.position;
            result.Velocity = mount.Motion.Velocity;
            result.SwimHeight = mount.Motion.SwimHeight;
            // Only yaw is kept. Pitch and roll are recorded as zero.
            result.Euler = new Vector3(0, entity.Transform.eulerAngles.y, 0);
            result.SpeedCategoryIndex = mount.Motion.SpeedCategoryIndex;
            result.MotionType = (int) mount.Motion.Type;
        }
        private static void ApplyCommandResult( MountModule mount, IMountCommandResult result ) {
            Transform t = mount.Entity.Transform;
            t.position = result.Position;
            t.eulerAngles = result.Euler;
            mount.Motion.Velocity = result.Velocity;
            mount.Motion.SwimHeight = result.SwimHeight;
            mount.Motion.SpeedCategoryIndex = result.SpeedCategoryIndex;
            mount.Motion.Type = (MountMotionType)result.MotionType;
            // After the transform is rewritten, the animal and the rider reload their data from
            // their transforms so they match the corrected pose.
            mount.Animal._LoadDataFromTransform();
            if (mount.Rider != null && mount.Rider.Transform)
                mount.Rider._LoadDataFromTransform();
        }

        void Update() {
            if(_mount != null && _mount.IsMounted) {
                // Only reached our own mount
                if( entity.isControllerOrOwner ) {
                    UpdateMountedAnimalAnimator();
                }

                // While an unloyal animal is ridden, the master starts a 60 s timer. Each expiry
                // fires WuHorseSetLoyaltyLevel and restarts the timer, so that happens about once
                // a minute of riding.
                if( g.IsMaster && !_mount.Animal.IsLoyal) {
                    if(!_mount.Animal.LoyaltyTimer.IsRunning() || _mount.Animal.LoyaltyTimer.HasExpired()) {
                         if(_mount.Animal.LoyaltyTimer.HasExpired())
                            WuHorseSetLoyaltyLevel.Fire(_mount.Animal);
                        _mount.Animal.LoyaltyTimer.Start(60);
                    }
                }
            }
        }

        void LateUpdate() {
            // Work around the fact that the base T-pose never goes away (probably because base Unity animator
            // controls the non-skinned character bones)
            if(_mount != null && _mount.IsMounted && _mount.Rider.Transform && _mount.RiderBone
                && _mount.Rider.Transform.IsChildOf(_mount.RiderBone)) {
                // Reapplied every LateUpdate, but only while the rider's transform sits under
                // RiderBone.
                _mount.Rider.Transform.localPosition = MountModule.MountedLocalPosition;
                _mount.Rider.Transform.localEulerAngles = MountModule.MountedLocalEulerAngles;
            }
        }


        /// <summary>
        /// Thresholds: a sideways travel velocity beyond 0.1 or a turn rate beyond 3 degrees per
        /// second picks a side, and a backward velocity beyond 0.1 sets Back. For example, forward
        /// velocity 0.5 while turning at -5 degrees per second gives Left true, with Right and Back
        /// false.
        /// </summary>
        private void UpdateMountedAnimalAnimator() {
            Animal anim = _mount.Animal;
            Vector2 rvel = anim.FacingRelativeTravelVelocity;
            var down = rvel.y < -0.1;
            var right = rvel.x > 0.1 || anim.RelativeFacingChangeDegreesPerSecond > 3.0f;
            var left = rvel.x < -0.1 || anim.RelativeFacingChangeDegreesPerSecond < -3.0f;
            var animator = anim.Script.Animation.m_Animator;
            animator.SetBool(AnimatorNameHash.Left, left);
            animator.SetBool(AnimatorNameHash.Right, right);
            animator.SetBool(AnimatorNameHash.Back, down);
            animator.SetFloat(AnimatorNameHash.SpeedRatio, anim.TravelSpeed);

            // The speed category index is cast directly to MovementType.
            MountModule.MovementType movementType = (MountModule.MovementType) _mount.Motion.SpeedCategoryIndex;
            
            // While falling, a raycast down to the ground suppresses the falling state when the mount is just about to land.
            var falling = _mount.Motion.Type == MountMotionType.FREE_FALL;
            if(falling) {
                // Descending with something within 0.05 m below counts as landing, so Falling is
                // cleared just before touchdown.
                if(_mount.Motion.Velocity.y < 0 && Physics.Raycast(new Ray(_mount.Entity.Position, Vector3.down), 0.05f))
                    falling = false;
            }
            
            // Falling, swimming and the speed category go to the animator found in Attached. The
            // direction flags and SpeedRatio went to the animal script's animator above.
            _animator.SetBool(AnimatorNameHash.Falling, falling);
            _animator.SetBool(AnimatorNameHash.Swimming, _mount.Motion.Type == MountMotionType.SWIM);
            MountModule.SetSpeedCategoryToAnimator(_animator, movementType);

            // The rider's animator mirrors the mount's speed category, falling and swimming so the
            // two animations stay in step.
            if(_mount.Rider.Script) {
                var riderAnim = _mount.Rider.Script.Animations.Animator;
                MountModule.SetSpeedCategoryToAnimator(riderAnim, movementType);
                riderAnim.SetBool(AnimatorNameHash.Falling, falling);
                riderAnim.SetBool(AnimatorNameHash.Swimming, _mount.Motion.Type == MountMotionType.SWIM);
            }
        }
    }
}
