/*
 * Advances a player's movement by one step according to its current motion mode. Move is the entry
 * point: it updates flight-style and fixed-frame facing state, dispatches to a per-mode routine
 * (free fall, fly, swim or walk), then derives travel speed and facing-relative velocity from the
 * position change. When firstTime is set, it also raises callbacks for differences between the
 * motion state before and after the step. Each per-mode routine builds player.Motion.Velocity,
 * moves the CharacterController through MoveAndUpdateWaterInfo, turns the player, and switches
 * Motion.Type when collision flags or water info call for another mode. Fly mode is entered and
 * left through the paired EnterFlyModeIfRequestedAndAble and ExitFlyMode, which also change the
 * controller's settings.
 */
namespace ylands {
    using System;
    using UnityEngine;

    internal static class PlayerMotor {
        /// <summary>
        /// Move_Walk turns this into a launch speed of sqrt(2 * JUMP_HEIGHT * Gravity), which is
        /// the speed that peaks at exactly this height under constant gravity.
        /// </summary>
        public const float JUMP_HEIGHT = 1.25f;
        public const float SWIM_DEPTH = 1f;
        public const float ARISE_SPEED_MIN = 1f;
        public const float ARISE_SPEED_MAX = 3f;
        public const float SUBMERGE_SPEED = 1f;
        /// <summary>
        /// Depth (a negative SwimHeight) at which waves stop lifting the swimmer; Move_Swim fades
        /// the wave offset linearly from full at the surface to none at this depth.
        /// </summary>
        public const float WAVES_HEIGHT_LIMIT_UNDER_WATER = -1.5f;

        /// <summary>
        /// Returns true only when fly mode was actually entered; callers then return at once, so
        /// the rest of their step is skipped for that frame. The request is refused when neither
        /// FLY_ON nor FLY_TOGGLE is set, when swimming 0.3 or more below the surface, when CanFly
        /// fails, or while looting.
        /// </summary>
        public static bool EnterFlyModeIfRequestedAndAble(Player player, MovementFlag input) {
            if ((input & (MovementFlag.FLY_ON | MovementFlag.FLY_TOGGLE)) == 0) {
                return false;
            }
            if ((player.Motion.Type == MotionType.SWIM) && player.Motion.SwimHeight <= -0.3f) {
                return false;
            }
            if (!CanFly(player)) {
                return false;
            }
            if (player.IsLooting) {
                return false;
            }
            // Disables the grounder, raises the slope limit to 89 so the controller slides over
            // almost any slope while flying, and lowers the capsule center to 0.65. ExitFlyMode
            // restores 46 and 0.8, so any change here must be mirrored there.
            player.EnableGrounder(false);
            player.Motion.Type = MotionType.FLY;
            // Velocity is zeroed so that momentum from walking, falling or swimming does not carry
            // into flight.
            player.Motion.Velocity = Vector3.zero;
            player.CharacterController.slopeLimit = 89f;
            Vector3 center = player.CharacterController.center;
            center.y = 0.65f;
            player.CharacterController.center = center;
            return true;
        }

        /// <summary>
        /// Move_Fly uses this for every way out of flight; toMode becomes the next Motion.Type, and
        /// the velocity reset means a landing or drop starts from rest.
        /// </summary>
        public static void ExitFlyMode(Player player, MotionType toMode) {
            player.EnableGrounder(true);
            player.Motion.Type = toMode;
            player.Motion.Velocity = Vector3.zero;
            player.CharacterController.slopeLimit = 46f;
            Vector3 center = player.CharacterController.center;
            center.y = 0.8f;
            player.CharacterController.center = center;
        }

        private static Vector3 SampleMainDirections(Vector3 forward, Vector3 right, MovementFlag flags) {
            Vector3 direction = Vector3.zero;
            if ((flags & MovementFlag.LEFT) != 0) {
                direction -= right;
            }
            if ((flags & MovementFlag.RIGHT) != 0) {
                direction += right;
            }
            if ((flags & MovementFlag.FORWARD) != 0) {
                direction += forward;
            }
            if ((flags & MovementFlag.BACK) != 0) {
                direction -= forward;
            }
            return direction;
        }

        private static void EnterSwimMode(Player player) {
            player.Motion.Type = MotionType.SWIM;
            player.Motion.Velocity = Vector3.zero;
            // SwimHeight is chosen so that Move_Swim's target height (surface + SwimYOffset +
            // SwimHeight) equals the current y, which keeps the player from jumping on entry.
            // Example: y 9.3, surface 10, offset -0.5 gives SwimHeight -0.2.
            player.Motion.SwimHeight = player.Position.y - player.Motion.SwimInfo.WaterSurfaceLevel - player.Motion.SwimYOffset;
        }

        private static void EnterWalkMode(Player player) {
            player.Motion.Type = MotionType.WALK;
            player.Motion.Velocity = Vector3.zero;
        }

        /// <summary>
        /// Compares the state captured before a step with the state after it and fires one callback
        /// per detected change; a null callbacks object makes this a no-op.
        /// </summary>
        public static void DispatchMotorStateChangeCallbacks(PlayerCallbacks callbacks, ref PlayerMotorState oldState, ref PlayerMotorState currentState) {
            if (callbacks == null) {
                return;
            }
            // MoveStartTime is stamped when movement starts and reset to -1 after OnMoveEnd, so -1
            // marks a player who is not moving.
            if (!oldState.bMoving && currentState.bMoving) {
                currentState.MoveStartTime = Time.time;
                callbacks.OnMoveStart.Invoke();
            } else if (oldState.bMoving && !currentState.bMoving) {
                callbacks.OnMoveEnd.Invoke();
                currentState.MoveStartTime = -1f;
            }
            // OnMotionTypeChange fires first, then the old mode's deactivation, then the new
            // mode's activation. RAGDOLL, ANIMATION_LOCKED and MOUNTED have no per-mode callback,
            // so WALK to RAGDOLL fires only OnWalkModeActive(false).
            if (oldState.Type != currentState.Type) {
                callbacks.OnMotionTypeChange.Invoke(oldState.Type, currentState.Type);
                switch (oldState.Type) {
                    case MotionType.SWIM:
                        callbacks.OnSwimModeActive.Invoke(false);
                        break;
                    case MotionType.WALK:
                        callbacks.OnWalkModeActive.Invoke(false);
                        break;
                    case MotionType.FLY:
                        callbacks.OnFlyModeActive.Invoke(false);
                        break;
                    case MotionType.FREE_FALL:
                        callbacks.OnFallModeActive.Invoke(false);
                        break;
                }
                switch (currentState.Type) {
                    case MotionType.SWIM:
                        callbacks.OnSwimModeActive.Invoke(true);
                        break;
                    case MotionType.WALK:
                        callbacks.OnWalkModeActive.Invoke(true);
                        break;
                    case MotionType.FLY:
                        callbacks.OnFlyModeActive.Invoke(true);
                        break;
                    case MotionType.FREE_FALL:
                        callbacks.OnFallModeActive.Invoke(true);
                        break;
                }
            }
            // Dive callbacks fire only on exact transitions between 0 and below 0. Move_Swim
            // clamps SwimHeight to at most 0, so 0 means at the surface; a change from 0.2 to -0.1
            // fires nothing.
            float swimHeight = oldState.SwimHeight;
            float currentSwimHeight = currentState.SwimHeight;
            if ((swimHeight == 0f) && (currentSwimHeight < 0f)) {
                callbacks.OnDiveModeActive.Invoke(true);
            } else if ((swimHeight < 0f) && (currentSwimHeight == 0f)) {
                callbacks.OnDiveModeActive.Invoke(false);
            }
        }

        /// <summary>
        /// The controller moves only when velocity is non-zero; otherwise the method returns
        /// CollisionFlags.None, and no ground contact is reported. Water info is refreshed every
        /// call, sampled waterOffset below the transform. bMoving reflects the requested velocity,
        /// not the actual displacement: horizontal speed above 0.05, or in fly mode also upward
        /// speed above 0.05, so descending alone does not count.
        /// </summary>
        private static CollisionFlags MoveAndUpdateWaterInfo(Player player, float dt, float waterOffset = 0f) {
            CollisionFlags collisionFlags = CollisionFlags.None;
            if (player.Motion.Velocity != Vector3.zero) {
                collisionFlags = player.CharacterController.Move(dt * player.Motion.Velocity);
                // Reloads cached player data from the transform, so Position reflects the new
                // location for the water and mode checks that follow.
                player._LoadDataFromTransform();
            }
            Vector3 samplePos = player.Transform.position - Vector3.up * waterOffset;
            SwimInfo.UpdateInfo(player.World.Engine, samplePos, out player.Motion.SwimInfo);
            Vector3 velocity = player.Motion.Velocity;
            player.Motion.bMoving = new Vector2(velocity.x, velocity.z).magnitude > 0.05f;
            if (player.Motion.Type == MotionType.FLY) {
                player.Motion.bMoving = player.Motion.bMoving || velocity.y > 0.05f;
            }
            return collisionFlags;
        }

        /// <summary>
        /// Builds an unnormalized direction from held keys, in a frame given by camera yaw and
        /// pitch, or by fixedFrameFacing yaw alone when the camera is not sampled or fixed-frame
        /// movement is set. Opposite keys cancel, and a diagonal has length √2, so callers
        /// normalize. With camera pitch, forward tilts and gives the direction a y part;
        /// bAlsoVertical adds ±1 for ASCEND or DESCEND.
        /// </summary>
        public static Vector3 ExtractDirectionVector(MovementInstructions instructions, float fixedFrameFacing, bool bSampleCamera, bool bAlsoVertical) {
            Quaternion quaternion;
            quaternion = new Quaternion();
            if (bSampleCamera && !instructions[MovementFlag.MOVE_RELATIVE_TO_FIXED_FRAME]) {
                quaternion = Quaternion.Euler(instructions.CameraPitch_eulerX, instructions.CameraYaw_eulerY, 0f);
            } else {
                quaternion = Quaternion.Euler(0f, fixedFrameFacing, 0f);
            }
            Vector3 forward = quaternion * Vector3.forward;
            Vector3 right = quaternion * Vector3.right;
            Vector3 direction = Vector3.zero;
            if (instructions[MovementFlag.RIGHT]) {
                direction += right;
            }
            if (instructions[MovementFlag.LEFT]) {
                direction -= right;
            }
            if (instructions[MovementFlag.FORWARD]) {
                direction += forward;
            }
            if (instructions[MovementFlag.BACK]) {
                direction -= forward;
            }
            if (bAlsoVertical && instructions[MovementFlag.ASCEND]) {
                direction.y++;
            }
            if (bAlsoVertical && instructions[MovementFlag.DESCEND]) {
                direction.y--;
            }
            return direction;
        }

        /// <summary>
        /// With an FPS camera, facing always follows camera yaw; otherwise fixed-frame movement
        /// keeps the yaw latched in Move, and free movement follows the camera.
        /// </summary>
        public static float SelectDesiredFacing(MovementInstructions instructions, float currentFixedFrameFacing) {
            if (instructions[MovementFlag.IS_FPS_CAMERA]) {
                return instructions.CameraYaw_eulerY;
            }
            return instructions[MovementFlag.MOVE_RELATIVE_TO_FIXED_FRAME] ? currentFixedFrameFacing : instructions.CameraYaw_eulerY;
        }

        /// <summary>
        /// With ALIGN_FACING_SLOWLY, the rotation snaps once within 2.5° of the target; otherwise
        /// it closes a fraction dt * 20 * turnSpeedFactor of the remaining rotation. Example: dt
        /// 0.02 closes 0.4 per step at factor 1, but only 0.08 at free fall's 0.2. Without the
        /// flag, facing snaps at once.
        /// </summary>
        public static void Turn(Player player, float desiredYFacing, float dt, MovementFlag flags, float turnSpeedFactor = 1f) {
            Quaternion result = Quaternion.identity;
            Quaternion target = Quaternion.Euler(0f, desiredYFacing, 0f);
            if ((flags & MovementFlag.ALIGN_FACING_SLOWLY) != 0) {
                Quaternion rotation = player.Transform.rotation;
                if (Mathf.Abs(Quaternion.Angle(rotation, target)) < 2.5f) {
                    result = target;
                } else {
                    result = Quaternion.Slerp(rotation, target, ((dt * 20f) * turnSpeedFactor));
                }
            } else {
                result = target;
            }
            player.Orientate(result, true);
        }

        /// <summary>
        /// Applies optional air steering and gravity, moves the player, then detects landing;
        /// landingVelocity receives the velocity at contact when the fall ends.
        /// </summary>
        private static void Move_FreeFall(Player player, MovementInstructions instructions, float dt, ref Vector3? landingVelocity, bool firstTime) {
            if (EnterFlyModeIfRequestedAndAble(player, instructions.Flags)) {
                return;
            }
            float desiredYFacing = SelectDesiredFacing(instructions, player.Motion.FixedFrameFacingY);
            // Steering runs only while a direction key is held, so otherwise horizontal momentum
            // is kept. It blends horizontal velocity toward the target by dt * 0.8 per step; at dt
            // 0.02 that is 1.6% of the gap, so direction changes in the air are slow.
            if (player.CanMove && instructions[MovementFlag.FORWARD | MovementFlag.BACK | MovementFlag.RIGHT | MovementFlag.LEFT]) {
                Vector3 direction = Vector3.zero;
                Quaternion facing = Quaternion.Euler(0f, desiredYFacing, 0f);
                Vector3 forward = facing * Vector3.forward;
                Vector3 right = facing * Vector3.right;
                if (instructions[MovementFlag.RIGHT]) {
                    direction += right;
                }
                if (instructions[MovementFlag.LEFT]) {
                    direction -= right;
                }
                if (instructions[MovementFlag.FORWARD]) {
                    direction += forward;
                }
                if (instructions[MovementFlag.BACK]) {
                    direction -= forward;
                }
                direction.Normalize();
                Vector2 targetVelocityXZ = new Vector2(direction.x, direction.z) * player.MoveSpeed;
                Vector2 currentVelocityXZ = new Vector2(player.Motion.Velocity.x, player.Motion.Velocity.z);
                Vector2 steeredVelocityXZ = Vector2.Lerp(currentVelocityXZ, targetVelocityXZ, dt * 0.8f);
                player.Motion.Velocity.x = steeredVelocityXZ.x;
                player.Motion.Velocity.z = steeredVelocityXZ.y;
            }
            float yVelocityOld = player.Motion.Velocity.y;
            // Gravity is integrated every step; no terminal speed is applied here.
            player.Motion.Velocity.y -= dt * g.Constant.Gravity;
            Vector3 positionOld = player.Transform.position;
            // For diagonal keys, facing follows the actual horizontal velocity rather than the key
            // input.
            AdjustFacing(instructions, new Vector2(player.Motion.Velocity.x, player.Motion.Velocity.z), ref desiredYFacing);
            CollisionFlags collisionFlags = MoveAndUpdateWaterInfo(player, dt, 0f);
            // If the move left the position unchanged while the player was already falling, the
            // gravity step is undone, so vertical speed stops growing while blocked; ragdolled
            // players are excluded.
            if (positionOld == player.Transform.position && yVelocityOld < -0.01 && !player.IsRagdolled) {
                player.Motion.Velocity.y = yVelocityOld;
            }
            if (player.CanTurn) {
                Turn(player, desiredYFacing, dt, instructions.Flags, 0.2f);
            }
            // Ground contact ends the fall as a land landing; otherwise, swimmable water ends it
            // as a water landing. Both pass the contact velocity on for damage.
            if ((collisionFlags & CollisionFlags.Below) != CollisionFlags.None) {
                landingVelocity = new Vector3?(player.Motion.Velocity);
                HandleFallEnd(player, landingVelocity.Value, false, firstTime);
            } else if (player.Motion.SwimInfo.ShouldSwim(player.Position)) {
                landingVelocity = new Vector3?(player.Motion.Velocity);
                HandleFallEnd(player, landingVelocity.Value, true, firstTime);
            }
        }

        /// <summary>
        /// Damage is 0.37 · vy², scaled by an angle factor that is 1 for a straight-down fall and
        /// drops to its floor of 0.1 from 81° onward. Horizontal speed adds no energy and only
        /// lowers the factor. Example: vy -16 straight down gives 37 · 256 · 0.01 = 94.72. Water
        /// always yields 0.
        /// </summary>
        public static float CalculateFallDamage(Vector3 fallingVelocity, bool water) {
            if (water) {
                return 0f;
            }
            float factor = water ? 0.3f : 1f;
            float energy = (37f * fallingVelocity.y) * fallingVelocity.y;
            float angle = Vector3.Angle(fallingVelocity, Vector3.down);
            float angleFactor = factor * Mathf.Clamp(1f - (angle / 90f), 0.1f, 1f);
            return (((angleFactor * energy) * 0.01f));
        }

        /// <summary>
        /// Above 80, damage is dealt as the truncated excess (94.72 gives 14), only when
        /// g.IsMaster. A straight-down fall crosses 80 at a vertical speed of about 14.7. The
        /// player is also ragdolled, unless in water, holding CANNOT_DIE_BY_DAMAGE or INVINCIBLE,
        /// or g.IsScenarioEditorMode is set.
        /// </summary>
        private static void HandleFallEnd(Player player, Vector3 fallingVelocity, bool water, bool isFirstTime) {
            float damage = CalculateFallDamage(fallingVelocity, water);
            bool place = ((damage > 80f) && (!water && !player.HasPassiveSkill(PlayerAttribute.CANNOT_DIE_BY_DAMAGE) && !player.HasPassiveSkill(PlayerAttribute.INVINCIBLE))) && !g.IsScenarioEditorMode;
            if (place) {
                player.Motion.Type = MotionType.RAGDOLL;
            } else if (water) {
                EnterSwimMode(player);
            } else {
                EnterWalkMode(player);
            }
            if ((damage > 80f) && g.IsMaster) {
                // The damage call is made whenever the threshold is exceeded, including for immune
                // players. Motion.Type becomes RAGDOLL on every peer, but WuEnterRagdoll fires
                // only in this IsMaster branch.
                player.UReceiveDamage((float)((int)(damage - 80f)), null, DamageCause.FALL, DamageType._BEGIN);
                if (place) {
                    WuEnterRagdoll.Fire(player);
                }
            }
        }

        /// <summary>
        /// Requires FLYING or BUSY_FLYING plus a positive UnitAttribute._BEGIN value. Move_Fly
        /// rechecks this every step, so losing either drops a flying player into free fall.
        /// </summary>
        public static bool CanFly(Player player) {
            return (player.HasPassiveSkill(PlayerAttribute.FLYING) || player.HasPassiveSkill(PlayerAttribute.BUSY_FLYING)) 
                && (player.GetAttributeValue(UnitAttribute._BEGIN) > 0f);
        }

        private static void Move_Ragdoll(Player player, float dt) {
        }

        /// <summary>
        /// Exits to FREE_FALL when the player is dead, can no longer fly, or sends FLY_OFF or
        /// FLY_TOGGLE. Flight has no gravity: velocity is MoveSpeed times the normalized direction,
        /// or zero when CanMove is false, so the player hovers.
        /// </summary>
        private static void Move_Fly(Player player, MovementInstructions instructions, float dt) {
            if (!player.IsAlive || !CanFly(player) || instructions[MovementFlag.FLY_OFF | MovementFlag.FLY_TOGGLE]) {
                ExitFlyMode(player, MotionType.FREE_FALL);
            } else {
                float desiredYFacing = SelectDesiredFacing(instructions, player.Motion.FixedFrameFacingY);
                bool upForced = false;
                float minHeight = float.MinValue;
                if (player.CanMove) {
                    // Camera pitch steers elevation only while bMouseControlsFlightElevation is
                    // set, which Move flips on FLIGHT_STYLE_TOGGLE; ASCEND and DESCEND always
                    // contribute.
                    Vector3 direction = ExtractDirectionVector(instructions, desiredYFacing, player.Motion.bMouseControlsFlightElevation, true).normalized;
                    float waterSurfaceLevel = float.MinValue;
                    if (upForced == player.Motion.SwimInfo.bAboveWater) {
                        waterSurfaceLevel = player.Motion.SwimInfo.WaterSurfaceLevel;
                    }
                    minHeight = waterSurfaceLevel - 0.2f;
                    if (upForced && (player.Position.y < minHeight)) {
                        direction.y = Mathf.Max(direction.y, 1f);
                    }
                    player.Motion.Velocity = player.MoveSpeed * direction;
                } else {
                    player.Motion.Velocity = Vector3.zero;
                }
                CollisionFlags oldWaterCollisionFlags = MoveAndUpdateWaterInfo(player, dt, 0f);
                if (player.CanTurn) {
                    Turn(player, desiredYFacing, dt, instructions.Flags, 1f);
                }
                if (upForced && (player.Position.y < minHeight)) {
                    Vector3 position = player.Transform.position;
                    position.y = Mathf.Min(player.Transform.position.y, minHeight);
                    player.Transform.position = position;
                    ExitFlyMode(player, MotionType.FREE_FALL);
                } else if ((oldWaterCollisionFlags & CollisionFlags.Below) > 0 && Vector3.Angle(player.Motion.Velocity, Vector3.down) < 46f) {
                    ExitFlyMode(player, MotionType.WALK);
                } else if (player.Motion.SwimInfo.ShouldSwim(player.Position + ((Vector3.up * 2f)))) {
                    ExitFlyMode(player, MotionType.SWIM);
                }
            }
        }

        public static bool IsForwardDiagonal(MovementFlag flags) {
            // A forward key combined with left or right; AdjustFacing uses this to turn toward the
            // travel direction.
            return (((flags & MovementFlag.FORWARD) != 0) && (((flags & MovementFlag.LEFT) != 0) || ((flags & MovementFlag.RIGHT) != 0)));
        }

        public static bool IsBackDiagonal(MovementFlag flags) {
            // A back key combined with left or right; if forward and back are both held with a
            // side key, this and IsForwardDiagonal are both true.
            return (((flags & MovementFlag.BACK) != 0) && (((flags & MovementFlag.LEFT) != 0) || ((flags & MovementFlag.RIGHT) != 0)));
        }

        public static bool IsOnlyLeft(MovementFlag flags) {
            // True for left even when right is also held, since only forward and back are
            // excluded.
            return (((flags & MovementFlag.LEFT) != 0) && (((flags & MovementFlag.FORWARD) == 0) && ((flags & MovementFlag.BACK) == 0)));
        }

        public static bool IsOnlyRight(MovementFlag flags) {
            return (((flags & MovementFlag.RIGHT) != 0) && (((flags & MovementFlag.FORWARD) == 0) && ((flags & MovementFlag.BACK) == 0)));
        }

        /// <summary>
        /// Outside the FPS camera, diagonal movement turns the character toward the travel
        /// direction; back diagonals negate it, so the character faces away and walks backward.
        /// 57.29578 is 180/π, and Atan2(x, z) gives the yaw, so (1, 1) yields 45°. Straight-line
        /// keys leave desiredYFacing unchanged.
        /// </summary>
        public static void AdjustFacing(MovementInstructions instructions, Vector2 motionDirXZ, ref float desiredYFacing) {
            if (!instructions[MovementFlag.IS_FPS_CAMERA]) {
                bool place = IsForwardDiagonal(instructions.Flags);
                bool backDiagonal = IsBackDiagonal(instructions.Flags);
                if (place || backDiagonal) {
                    if (backDiagonal) {
                        motionDirXZ = -motionDirXZ;
                    }
                    desiredYFacing = 57.29578f * Mathf.Atan2(motionDirXZ.x, motionDirXZ.y);
                }
            }
        }

        /// <summary>
        /// Sets input velocity and any jump, moves the player, then switches to free fall or swim
        /// when contact or water demand it.
        /// </summary>
        private static void Move_Walk(Player player, MovementInstructions instructions, float dt, bool firstTime) {
            if (EnterFlyModeIfRequestedAndAble(player, instructions.Flags)) {
                return;
            }
            float desiredYFacing = SelectDesiredFacing(instructions, player.Motion.FixedFrameFacingY);
            if (player.CanMove) {
                Vector3 direction = ExtractDirectionVector(instructions, desiredYFacing, false, false).normalized;
                player.Motion.Velocity = player.MoveSpeed * direction;
                if (instructions[MovementFlag.JUMP]) {
                    // Platform motion is added as LastDelta / dt, so a platform that moved 0.1 in
                    // a 0.02 step adds 5 to the launch velocity.
                    player.Motion.Velocity += (Vector3.up * Mathf.Sqrt(((2f * JUMP_HEIGHT) * g.Constant.Gravity)));
                    PlayerInVehicle followDynamicObject = player.Script.FollowDynamicObject;
                    if (followDynamicObject != null) {
                        player.Motion.Velocity += (followDynamicObject.LastDelta / dt);
                    }
                    if (firstTime) {
                        player.Script.Animations.SetJump();
                    }
                } else {
                    // A constant -10 keeps the controller pressed onto the ground, so Move reports
                    // Below each step, even walking downhill, and velocity is never zero, so Move
                    // always runs. Without it, the ground check below would drop the player into
                    // free fall.
                    player.Motion.Velocity.y = -10f;
                }
                AdjustFacing(instructions, new Vector2(direction.x, direction.z), ref desiredYFacing);
            } else {
                player.Motion.Velocity = Vector3.zero;
                player.Motion.Velocity.y = -10f;
            }
            CollisionFlags oldWaterCollisionFlags = MoveAndUpdateWaterInfo(player, dt, 0f);
            if (player.CanTurn) {
                Turn(player, desiredYFacing, dt, instructions.Flags, 1f);
            }
            // Leaving the ground or jumping switches to FREE_FALL. Walking off an edge resets
            // vertical speed to 0, so the fall starts from rest instead of -10, and inherits the
            // platform's velocity; a jump keeps its launch velocity. Water is checked only while
            // grounded.
            if (((oldWaterCollisionFlags & CollisionFlags.Below) == CollisionFlags.None) || instructions[MovementFlag.JUMP]) {
                player.Motion.Type = MotionType.FREE_FALL;
                if (!instructions[MovementFlag.JUMP]) {
                    player.Motion.Velocity.y = 0f;
                    PlayerInVehicle followDynamicObject = player.Script.FollowDynamicObject;
                    if (followDynamicObject != null) {
                        player.Motion.Velocity += (followDynamicObject.LastDelta / dt);
                    }
                }
            } else if (player.Motion.SwimInfo.ShouldSwim(player.Position)) {
                EnterSwimMode(player);
            }
        }

        /// <summary>
        /// Horizontal speed is half of MoveSpeed along the camera-relative direction. Vertical
        /// velocity is not taken from input; it steers y toward surface + SwimYOffset + SwimHeight
        /// plus a wave term, where SwimHeight is the depth below the surface and is at most 0 after
        /// input handling.
        /// </summary>
        private static void Move_Swim(Player player, MovementInstructions instructions, float dt) {
            if (EnterFlyModeIfRequestedAndAble(player, instructions.Flags)) {
                return;
            }
            float desiredYFacing = SelectDesiredFacing(instructions, player.Motion.FixedFrameFacingY);
            if (player.CanMove) {
                Vector3 direction = ExtractDirectionVector(instructions, desiredYFacing, true, false).normalized;
                player.Motion.Velocity = direction * player.MoveSpeed * 0.5f;
                float verticalSpeed = direction.y * 2f;
                if (verticalSpeed > 1.5f) {
                    verticalSpeed = 1.5f;
                }
                else if (verticalSpeed < -1.5f) {
                    verticalSpeed = -1.5f;
                }
                // Look pitch changes depth only when already 0.3 or more under, looking down
                // steeper than direction.y -0.78 (about 51°), or having any upward component. A
                // shallow downward look at the surface therefore swims level.
                if (player.Motion.SwimHeight < -0.3f || direction.y < -0.78f || direction.y > 0f) {
                    player.Motion.SwimHeight += dt * verticalSpeed;
                }
                if (instructions[MovementFlag.DESCEND]) {
                    player.Motion.SwimHeight -= dt * 1.5f;
                }
                if (instructions[MovementFlag.ASCEND]) {
                    // Because direction is normalized, a squared magnitude below 0.3 means no
                    // direction key is held; then ASCEND rises at 6 per second, as does looking
                    // steeply up, and otherwise at 1.5.
                    if (direction.sqrMagnitude < 0.3f || direction.y > 0.8f) {
                        player.Motion.SwimHeight += dt * 6f;
                    } else {
                        player.Motion.SwimHeight += dt * 1.5f;
                    }
                }
                // Clamping at 0 stops the target from rising above the surface and produces the
                // exact 0 that the dive callbacks test.
                player.Motion.SwimHeight = Mathf.Min(player.Motion.SwimHeight, 0f);
                Vector3 horizontal = new Vector3(direction.x, 0f, direction.z);
                // Outside the FPS camera, the player turns toward the horizontal swim direction
                // only when it is significant, so steep vertical swimming keeps the current
                // facing.
                if (horizontal.sqrMagnitude > 0.1f && !instructions[MovementFlag.IS_FPS_CAMERA]) {
                    desiredYFacing = 57.29578f * Mathf.Atan2(horizontal.x, horizontal.z);
                }
            } else {
                player.Motion.Velocity = Vector3.zero;
            }
            // Both values are read before the depth and death adjustments below, so those
            // adjustments reach the target height only on the next step.
            float swimHeight = player.Motion.SwimHeight;
            float swimYOffset = player.Motion.SwimYOffset;
            float wakeTime;
            // Wave time comes from the WaterSimulationTime singleton when its bypass is set,
            // otherwise from the instructions.
            if (CSingleton<WaterSimulationTime>.Instance.BypassMovementInstructionTime) {
                wakeTime = CSingleton<WaterSimulationTime>.Instance.CurrentTime;
            } else {
                wakeTime = instructions.WaveSimulationTime;
            }
            float waveHeight = WaterManager.Instance.GetWaveHeight(player.Position, player.Motion.SwimInfo.WaterDepth, wakeTime);
            // waveFactor is 1 at the surface, 0.5 at -0.75 and 0 at -1.5 or deeper; half the wave
            // height, scaled by it, shifts the target.
            float waveFactor = 1f - (Math.Max(player.Motion.SwimHeight, WAVES_HEIGHT_LIMIT_UNDER_WATER) / WAVES_HEIGHT_LIMIT_UNDER_WATER);
            // Depth never exceeds the water depth, keeping the target above the bottom.
            if (player.Motion.SwimHeight < -player.Motion.SwimInfo.WaterDepth) {
                player.Motion.SwimHeight = -player.Motion.SwimInfo.WaterDepth;
            }
            // Dead swimmers rise at 1.5 per second but stop at -0.05, just under the surface,
            // never at 0.
            if (player.Motion.SwimHeight < -0.05f && player.IsDead) {
                player.Motion.SwimHeight += dt * 1.5f;
                player.Motion.SwimHeight = Mathf.Min(player.Motion.SwimHeight, -0.05f);
            }
            swimYOffset += (waveHeight * 0.5f) * waveFactor;
            float y = player.Position.y;
            float targetY = (player.Motion.SwimInfo.WaterSurfaceLevel + swimYOffset) + swimHeight;
            float deltaY = targetY - y;
            // Proportional follow: 0.1 below the target gives 0.91 upward, while 0.1 above gives
            // 1.3 downward, so excess height is corrected faster than excess depth.
            deltaY *= (deltaY > 0f) ? 9.099999f : 13f;
            player.Motion.Velocity.y = deltaY;
            // Water is sampled lower by the positive wave height; troughs leave the sample at the
            // transform.
            MoveAndUpdateWaterInfo(player, dt, Math.Max(0f, waveHeight));
            if (player.CanTurn) {
                Turn(player, desiredYFacing, dt, instructions.Flags, 1f);
            }
            // The player leaves for WALK, with zero velocity, once the water at its position is no
            // longer swimmable.
            if (!player.Motion.SwimInfo.ShouldSwim(player.Position)) {
                EnterWalkMode(player);
            }
        }

        public static void Move(Player player, MovementInstructions instructions, float dt, bool firstTime) {
            // Captured before any mode routine changes Motion; the callback dispatch at the end
            // compares it with the updated state.
            PlayerMotorState oldState = player.Motion;
            // Flips the flight style on every step that carries the flag.
            if (instructions[MovementFlag.FLIGHT_STYLE_TOGGLE]) {
                player.Motion.bMouseControlsFlightElevation = !player.Motion.bMouseControlsFlightElevation;
            }
            // float.MinValue marks the fixed-frame facing as unset: it is cleared whenever
            // fixed-frame movement is off, latched to camera yaw on the first step it is on, and
            // then kept, so the camera can rotate without turning the movement frame.
            if (!instructions[MovementFlag.MOVE_RELATIVE_TO_FIXED_FRAME]) {
                player.Motion.FixedFrameFacingY = float.MinValue;
            } else if (player.Motion.FixedFrameFacingY == float.MinValue) {
                player.Motion.FixedFrameFacingY = instructions.CameraYaw_eulerY;
            }
            // Platform following and the callback dispatch below run only when firstTime is set.
            if (firstTime) {
                player.Script.FollowDynamicObject.FollowContactPoint();
            }

            Vector3 positionOld = player.Transform.position;
            float eulerY = player.EulerAngles.y;
            Vector3? landingVelocity = null;
            // RAGDOLL, ANIMATION_LOCKED and MOUNTED players are not moved here.
            switch (player.Motion.Type) {
                case MotionType.FREE_FALL:
                    Move_FreeFall(player, instructions, dt, ref landingVelocity, firstTime);
                    break;
                case MotionType.FLY:
                    Move_Fly(player, instructions, dt);
                    break;
                case MotionType.SWIM:
                    Move_Swim(player, instructions, dt);
                    break;
                case MotionType.WALK:
                    Move_Walk(player, instructions, dt, firstTime);
                    break;
                case MotionType.RAGDOLL:
                case MotionType.ANIMATION_LOCKED:
                case MotionType.MOUNTED:
                    break;
            }
            // The old position is flattened to the new height, so only horizontal displacement
            // counts. It is then rotated by -yaw into the facing frame, with x sideways and y
            // forward. Example: facing 90° and moving 1 along +x in 0.1 gives (0, 10).
            if (player.Motion.Type != MotionType.MOUNTED) {
                Vector3 flatPositionOld = new Vector3(positionOld.x, player.Position.y, positionOld.z);
                Vector3 position = player.Position;
                float distance = Vector3.Distance(flatPositionOld, position);
                Vector3 delta = position - flatPositionOld;
                Quaternion quaternion = Quaternion.AngleAxis(-player.EulerAngles.y, Vector3.up);
                Vector3 vectorLocal = quaternion * delta;
                player.FacingRelativeTravelVelocity = new Vector2(vectorLocal.x, vectorLocal.z) / dt;
                player.RelativeFacingChangeDegreesPerSecond = (player.EulerAngles.y - eulerY) / dt;
                player.TravelSpeed = distance / dt;
            }
            // Callbacks are raised only when firstTime is set, comparing against the state
            // captured at entry.
            if (firstTime) {
                DispatchMotorStateChangeCallbacks(player.Callbacks, ref oldState, ref player.Motion);
            }
        }

        public enum RagdollState : int {
            Animated = 0,
            Ragdolled = 1,
            BlendToAnim = 2,
        }
    }
}
