/*
 * Drives a ridden animal's movement as a small state machine over mount.Motion.Type. Move picks a
 * routine for the current state: free fall, swim, grounded or braking. That routine builds a
 * velocity from the movement flags, moves the character controller through MoveAndUpdateWaterInfo,
 * and then switches state from the returned collision flags and the refreshed swim info. Facing
 * comes from ExtractDirection and is applied through Turn, optionally slerped. After the routine,
 * Move derives local-frame travel speed and turn rate from the change in position and yaw, and
 * copies them to the rider. All of this state lives in mount.Motion, which each routine reads and
 * overwrites in turn.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ylands
{
    internal static class MountMotor
    {
        /// <summary>
        /// Default rate for Turn's slerp. It is multiplied by dt and the turn speed factor, so 30
        /// with dt 0.02 and factor 1 moves 60% of the remaining angle per step.
        /// </summary>
        private const float TURN_MOUNTED_MAGIC_CONSTANT = 30.0f;

        /// <summary>
        /// Resets swim height to zero and stops all motion, so swimming starts from rest whatever
        /// speed the mount arrived with.
        /// </summary>
        public static void EnterSwimMode(MountModule mount)
        {
            mount.Motion.Type = MountMotionType.SWIM;
            mount.Motion.SwimHeight = 0.0f;
            mount.Motion.Velocity = Vector3.zero;
        }

        /// <summary>
        /// Only the vertical velocity is replaced. The -4 downward push lets the next controller
        /// move touch the ground and report CollidedBelow, which the grounded and braking routines
        /// need in order to stay out of FREE_FALL.
        /// </summary>
        public static void EnterGroundedMode(MountModule mount)
        {
            mount.Motion.Type = MountMotionType.GROUNDED;
            mount.Motion.Velocity.y = -4.0f;
        }

        /// <summary>
        /// Moves the controller by velocity times dt, then resamples the water info and the bMoving
        /// flag. When velocity is zero or the controller is disabled, nothing moves and the result
        /// has no flags, which callers read as not standing on ground. waterOffset lowers the water
        /// sample point along the entity's up axis; Move_Swim passes the positive part of the wave
        /// height.
        /// </summary>
        private static CollisionFlags MoveAndUpdateWaterInfo(
            MountModule mount, float dt, bool shouldstop = false,
            float waterOffset = 0.0f)
        {
            CollisionFlags result = 0;
            if (mount.Motion.Velocity != Vector3.zero &&
                mount.Controller.enabled)
            {
                result = mount.Controller.Move(
                    dt * mount.Motion.Velocity);
                // Pulls the controller's new transform back into the animal's own position data
                // after the move.
                mount.Animal._LoadDataFromTransform();
            }

            Vector3 posToCheck =
                mount.Entity.Transform.position -
                mount.Entity.Transform.up * waterOffset;
            SwimInfo.UpdateInfo(mount.World.Engine, posToCheck,
                out mount.Motion.SwimInfo);

            Vector3 velocity = mount.Motion.Velocity;
            // Counts horizontal speed only, so falling straight down or the grounded -4 push does
            // not count as moving; the threshold is 0.05 units per second.
            mount.Motion.bMoving =
                new Vector2(velocity.x, velocity.z).magnitude > 0.05f;
            return result;
        }

        /// <summary>
        /// Runs one movement step for the current motion type. It then derives the animal's
        /// local-frame velocity, turn rate and travel speed from how its position and yaw changed
        /// during the step, and mirrors them onto the rider if there is one.
        /// </summary>
        public static void Move(MountModule mount,
            MovementInstructions instructions,
            float dt, bool firstTime)
        {
            var state = mount.Motion;

            var oldVelocity = mount.Motion.Velocity;


            // float.MinValue marks that no fixed frame is set. While MOVE_RELATIVE_TO_FIXED_FRAME
            // stays set, the camera yaw is captured once on the first step and then kept, so later
            // camera turns do not change it. Clearing the flag resets the mark.
            if (!instructions[MovementFlag.MOVE_RELATIVE_TO_FIXED_FRAME])
            {
                mount.Motion.FixedFrameFacingY = float.MinValue;
            }
            else if (mount.Motion.FixedFrameFacingY == float.MinValue)
            {
                mount.Motion.FixedFrameFacingY = instructions.CameraYaw_eulerY;
            }

            // Captured before the state routine runs, as the baseline for the travel and turn-rate
            // values computed after it.
            var opos = mount.Animal.Position;
            var oyRot = mount.Animal.EulerAngles.y;

            switch (state.Type)
            {
                case MountMotionType.FREE_FALL:
                    Vector3? landingVeclocity;
                    Move_FreeFall(mount, instructions, dt, out landingVeclocity);
                    break;
                case MountMotionType.SWIM:
                    Move_Swim(mount, instructions, dt);
                    break;
                case MountMotionType.GROUNDED:
                    Move_Grounded(mount, instructions, dt, firstTime);
                    break;
                case MountMotionType.BREAKING:
                    Move_Grounded_Break(mount, instructions, dt);
                    break;
                // Brakes like BREAKING, but whichever state braking ends in (free fall, swim or
                // grounded) is replaced by ANIMATION_LOCKED.
                case MountMotionType.BREAKING_BEFORE_THROW:
                    Move_Grounded_Break(mount, instructions, dt);
                    if (mount.Motion.Type != MountMotionType.BREAKING_BEFORE_THROW)
                    {
                        //This would be awkward if we just returned to FREE FALL.
                        //be lazy, lock us in the ANIMATION_LOCKED state afterall.
                        mount.Motion.Type = MountMotionType.ANIMATION_LOCKED;
                    }
                    break;
                // These states move nothing here, so the derived travel values below come out as
                // zero for the step.
                case MountMotionType.ANIMATION_LOCKED:
                case MountMotionType.REARING:
                    //stay
                    break;
            }


            var npos = mount.Animal.Transform.position;

            // Combines the old XZ with the new height, so vertical motion is excluded from the
            // distance and the delta.
            var transportedFlatPos = new Vector3(opos.x, npos.y, opos.z);

            var travelDistanceOnXZ = Vector3.Distance(transportedFlatPos, npos);
            var travelDelta =
                npos - transportedFlatPos; //relative travel on XZ plane

            // Rotating by minus the current yaw turns the world delta into the animal's frame,
            // with x sideways and z forward. For example, yaw 90 and a move of 1 along world +X in
            // dt 0.5 gives a FacingRelativeTravelVelocity of (0, 2): straight ahead at 2 per
            // second.
            var facingRelativeTravelDelta =
                Quaternion.AngleAxis(-mount.Animal.EulerAngles.y,
                    Vector3.up) * travelDelta; //relative to local coordinate system


            //*** sync extra variables ***
            var animal = mount.Animal;

            animal.FacingRelativeTravelVelocity =
                new Vector2(facingRelativeTravelDelta.x,
                    facingRelativeTravelDelta.z) / dt;

            // Raw difference of the Euler y angle before and after the step, divided by dt.
            animal.RelativeFacingChangeDegreesPerSecond =
                (mount.Animal.EulerAngles.y - oyRot) / dt;

            animal.TravelSpeed = travelDistanceOnXZ / dt;

            var player = mount.Rider;
            if (player != null)
            {
                player.FacingRelativeTravelVelocity =
                    animal.FacingRelativeTravelVelocity;
                player.RelativeFacingChangeDegreesPerSecond =
                    animal.RelativeFacingChangeDegreesPerSecond;
                player.TravelSpeed = animal.TravelSpeed;
            }

            // Any change in velocity, including a state switch that zeroes or replaces it, forces
            // the interaction hints to refresh.
            if (oldVelocity != mount.Motion.Velocity)
            {
                //should update interaction
                CSingleton<gui.YGUIIneractionHintManager>.Instance
                    .ForceRefresh();
            }
        }

        // ************* GROUNDED *************

        private static void ChangeAnimalSpeed(
            ref MountMotorState state,
            bool next,
            MountModule.Facet proto)
        {
            // Steps the speed category up or down by one and clamps it to 0..2, giving three
            // categories. For example, index 2 with faster stays 2, and index 0 with slower stays
            // 0.
            int maxSpeedCategory = 3;
            int speedCategoryIndex = state.SpeedCategoryIndex;
            speedCategoryIndex =
                Mathf.Clamp(speedCategoryIndex + (next ? 1 : -1), 0,
                    maxSpeedCategory - 1);
            state.SpeedCategoryIndex = speedCategoryIndex;
        }

        /// <summary>
        /// Keeps the horizontal velocity the mount had when it left the ground and adds only
        /// gravity to y; ExtractDirection is used here just for the facing it outputs. Landing is
        /// checked after the move. Touching ground wins over water, and either case ends the fall
        /// through HandleFallEnd with the velocity at impact.
        /// </summary>
        private static void Move_FreeFall(MountModule mount,
            MovementInstructions instructions,
            float dt, out Vector3? landingVelocity)
        {
            float yFacing;
            ExtractDirection(mount, instructions, dt,
                (MountModule.MovementType) mount.Motion.SpeedCategoryIndex,
                out yFacing);

            //Gravity
            mount.Motion.Velocity.y -= dt * g.Constant.Gravity;


            // Steers facing toward the current horizontal velocity when only left or only right is
            // held, unless the FPS camera is active.
            AdjustFacing(mount, instructions,
                new Vector2(mount.Motion.Velocity.x,
                    mount.Motion.Velocity.z), ref yFacing);

            var result = MoveAndUpdateWaterInfo(mount, dt);

            var animal = mount.Animal;
            // Turning uses a reduced factor of 0.6 while airborne, unless Turn replaces it because
            // the speed category is 1 or 2.
            if (animal.CanTurn)
                Turn(mount, yFacing, dt, instructions.Flags, 0.6f,
                    TURN_MOUNTED_MAGIC_CONSTANT);

            landingVelocity = null;
            if ((result & CollisionFlags.CollidedBelow) != 0)
            {
                landingVelocity = mount.Motion.Velocity;
                HandleFallEnd(mount, landingVelocity.Value, false);
            }
            else if (mount.Motion.SwimInfo.ShouldSwim(mount.Entity.Position))
            {
                landingVelocity = mount.Motion.Velocity;
                HandleFallEnd(mount, landingVelocity.Value, true);
            }
        }

        /// <summary>
        /// Fall damage is computed from the impact velocity, which is passed by value, so the mode
        /// switch below can reset Motion.Velocity without affecting it.
        /// </summary>
        private static void HandleFallEnd(MountModule mount,
            Vector3 fallVelocity, bool water)
        {
            var fallDamage =
                PlayerMotor.CalculateFallDamage(fallVelocity, water);
            if (water)
            {
                EnterSwimMode(mount);
            }
            else
            {
                EnterGroundedMode(mount);
            }

            // Only damage above 80 is applied, and only when g.IsMaster is true. The excess is
            // truncated to a whole number, so 95.7 gives 15. The rider-throw check is requested
            // before the damage is dealt.
            if (fallDamage > 80.0f && g.IsMaster)
            {
                mount.CheckForRiderThrowAsap();
                mount.Entity.UReceiveDamage((float) (int) (fallDamage - 80.0f),
                    null, DamageCause.FALL, DamageType._BEGIN);
            }
        }

        /// <summary>
        /// Swims at the prototype's _LAND_MOVE_TYPE_END speed, turning with that type's turning
        /// speed. Vertical velocity acts as a spring toward the water surface plus a wave offset.
        /// The mount leaves swimming for GROUNDED once the refreshed swim info says its position
        /// should no longer swim.
        /// </summary>
        private static void Move_Swim(MountModule mount,
            MovementInstructions instructions,
            float dt)
        {
            float yFacing;
            Vector3 motionDir = ExtractDirection(mount, instructions, dt,
                MountModule.MovementType._LAND_MOVE_TYPE_END, out yFacing);

            float desiredVelocityMagnitude =
                mount.Prototype.GetMoveSpeed(
                    MountModule.MovementType._LAND_MOVE_TYPE_END);

            // Scales speed by the _BEGIN attribute read as a percentage, floored at zero: 50 gives
            // half speed, and 0 or any negative value stops the mount.
            desiredVelocityMagnitude *=
                Mathf.Max(0.0f,
                    mount.Animal.GetAttributeValue(UnitAttribute._BEGIN) /
                    100.0f);

            if (mount.Rider != null)
            {
                desiredVelocityMagnitude *= mount.Rider.SpeedHackMod;
            }

            mount.Motion.Velocity = motionDir * desiredVelocityMagnitude;

            // Vertical rate for swim height: twice the vertical direction, clamped to at most 1.5
            // per second either way.
            var s = motionDir.y * 2.0f;
            if (s > 1.5f) s = 1.5f;
            else if (s < -1.5f) s = -1.5f;

            if (mount.Motion.SwimHeight < -0.3f ||
                motionDir.y < -0.85f || motionDir.y > 0.0f)
                mount.Motion.SwimHeight += dt * s;

            // Swim height is kept at or below zero here, and at or above minus the water depth
            // further down.
            mount.Motion.SwimHeight =
                Mathf.Min(mount.Motion.SwimHeight, 0.0f);

            var motionDirXZ = new Vector3(motionDir.x, 0.0f, motionDir.z);

            // With enough horizontal motion (squared length above 0.1) and no FPS camera, facing
            // is set to the yaw of the motion direction. For example, direction (1, 0, 0) gives
            // atan2(1, 0) = 90 degrees.
            if (motionDirXZ.sqrMagnitude > 0.1f &&
                !instructions[MovementFlag.IS_FPS_CAMERA])
            {
                yFacing = (180.0f) /
                          Mathf.PI * Mathf.Atan2(motionDirXZ.x,
                              motionDirXZ.z);
            }

            var waterOfs = mount.Motion.SwimYOffset;

            float time;
            // Wave time comes from the instruction unless the water simulation singleton asks to
            // bypass it, in which case the singleton's own current time is used.
            if (CSingleton<WaterSimulationTime>.Instance.BypassMovementInstructionTime)
            {
                time = CSingleton<WaterSimulationTime>.Instance.CurrentTime;
            }
            else
            {
                time = instructions.WaveSimulationTime;
            }

            var waveH = WaterManager.Instance
                .GetWaveHeight(mount.Entity.Position,
                    mount.Motion.SwimInfo.WaterDepth, time);
            // Wave influence fades with depth: swim height 0 gives 1, -0.75 gives 0.5, and -1.5 or
            // lower gives 0. It is computed before the depth clamp and the dead-rider rise below.
            var dexterity = 1.0f -
                            Math.Max(mount.Motion.SwimHeight, -1.5f) / -1.5f;

            if (mount.Motion.SwimHeight < -mount.Motion.SwimInfo.WaterDepth)
            {
                mount.Motion.SwimHeight =
                    -mount.Motion.SwimInfo.WaterDepth;
            }

            // With a dead rider, the mount rises at 1.5 per second but stops at -0.05 rather than
            // 0.
            if (mount.Motion.SwimHeight < -0.05f &&
                mount.Rider.IsDead)
            {
                mount.Motion.SwimHeight += dt * 1.5f;

                mount.Motion.SwimHeight =
                    Mathf.Min(mount.Motion.SwimHeight, -0.05f);
            }

            // Half the wave height, weighted by the depth factor, is added to the swim offset to
            // get the target height above the water surface level.
            waterOfs += waveH * 0.5f * dexterity;

            float currentH = mount.Entity.Position.y;

            float targetH =
                mount.Motion.SwimInfo.WaterSurfaceLevel +
                waterOfs;

            // Proportional correction: the height error becomes vertical velocity, with gain 9.1
            // when below the target and 13 when above it. For example, 0.2 below the target gives
            // an upward 1.82 per second.
            float deltaH = targetH - currentH;
            deltaH *= deltaH > 0.0f ? 9.099999f : 13.0f;
            mount.Motion.Velocity.y = deltaH;
            MoveAndUpdateWaterInfo(mount, dt, false, Math.Max(0.0f, waveH));

            // Swimming turns with factor 0.7 and rate 10, slower than the mounted default of 30,
            // unless the speed category overrides the factor.
            Turn(mount, yFacing, dt, instructions.Flags, 0.7f, 10.0f);
            if (!mount.Motion.SwimInfo.ShouldSwim(mount.Entity.Position))
                EnterGroundedMode(mount);
        }

        /// <summary>
        /// Rotates the animal to the desired yaw. With ALIGN_FACING_SLOWLY, it slerps from the
        /// current rotation by dt times magicConstat times the factor, and snaps once within 1
        /// degree. Unity clamps that fraction to 1, so large values snap too. Without the flag, it
        /// snaps at once.
        /// </summary>
        public static void Turn(MountModule mount, float desiredYFacing,
            float dt, MovementFlag flags, float turnSpeedFactor = 1.0f,
            float magicConstat = TURN_MOUNTED_MAGIC_CONSTANT)
        {
            var targetRotation = Quaternion.identity;

            var desiredRotation = Quaternion.Euler(0.0f, desiredYFacing, 0.0f);

            // Speed categories 1 and 2 override the caller's factor with 1.5 and 3.0; category 0
            // keeps the caller's factor.
            if (mount.Motion.SpeedCategoryIndex != 0 &&
                mount.Motion.SpeedCategoryIndex <
                3) //*1.0 1.5 3... then we are galopping
                turnSpeedFactor = mount.Motion.SpeedCategoryIndex * 1.5f;


            if ((flags & MovementFlag.ALIGN_FACING_SLOWLY) != 0)
            {
                var currentRotation = mount.Animal.Transform.rotation;

                if (Mathf.Abs(Quaternion.Angle(currentRotation,
                        desiredRotation)) < 1.0f)
                {
                    targetRotation = desiredRotation;
                }
                else
                {
                    targetRotation = Quaternion.Slerp(currentRotation,
                        desiredRotation,
                        dt * magicConstat * turnSpeedFactor);
                }
            }
            else
                targetRotation = desiredRotation;
            mount.Animal.Orientate(targetRotation, true);
        }


        /// <summary>
        /// Resets the speed category, then decays horizontal velocity by a factor of 1 - 3·dt per
        /// step (0.94 at dt 0.02) while pushing down by 4. Below 0.5 per second, it switches to
        /// FREE_FALL without moving. After a move, it goes to FREE_FALL if no ground was hit, to
        /// swimming if the water check asks for it, or to GROUNDED once slow enough.
        /// </summary>
        private static void Move_Grounded_Break(MountModule mount,
            MovementInstructions instructions, float dt)

        {
            mount.Motion.SpeedCategoryIndex = 0;

            var currentVelocity = mount.Motion.Velocity;
            currentVelocity.y = 0.0f;

            if (currentVelocity.magnitude < 0.5f)
            {
                mount.Motion.Type = MountMotionType.FREE_FALL;
            }
            else
            {
                currentVelocity *= (1.0f - dt * 3.0f);
                mount.Motion.Velocity = currentVelocity;
                mount.Motion.Velocity.y = -4.0f;

                var result = MoveAndUpdateWaterInfo(mount, dt);

                if ((result & CollisionFlags.CollidedBelow) == 0)
                {
                    mount.Motion.Type = MountMotionType.FREE_FALL;
                }
                else if (
                    mount.Motion.SwimInfo.ShouldSwim(mount.Entity.Position))
                    EnterSwimMode(mount);

                else if (currentVelocity.magnitude < 0.5f)
                {
                    mount.Motion.Type = MountMotionType.GROUNDED;
                }
            }
        }

        /// <summary>
        /// Brakes movement
        /// </summary>
        /// <param name="mount"></param>
        /// <param name="newMotion"></param>
        /// <param name="bSetAnimatorParameter"></param>
        /// <returns>
        /// Wether the brake should be followed by a partial resume
        /// </returns>
        public static bool BrakeFromGrounded(MountModule mount,
            MountMotionType
                newMotion,
            bool bSetAnimatorParameter)
        {
            mount.Motion.Type = newMotion;

            // Only a moving speed category with animator updates allowed keeps the velocity and
            // fires the horseBrake trigger, leaving Move_Grounded_Break to decay it. Otherwise
            // velocity is zeroed, so a following Move_Grounded_Break sees a speed under 0.5 and
            // switches to FREE_FALL at once.
            if (mount.Motion.SpeedCategoryIndex > 0 &&
                bSetAnimatorParameter)
            {
                var animator = mount.Animal.Script.Animation.m_Animator;
                animator.SetTrigger(AnimatorNameHash.horseBrake);
                return true;
            }
            else
            {
                mount.Motion.Velocity = Vector3.zero;
                return false;
            }
        }

        /// <summary>
        /// Turns the current global yaw by the prototype turning speed times dt, with LEFT winning
        /// over RIGHT, and wraps it into 0..360, so 5 minus a 10-degree turn gives 355. It returns
        /// a horizontal unit vector along that yaw for FORWARD, a half-length reversed one for BACK
        /// (which wins over FORWARD), and zero when neither is held. desiredYFacing is produced in
        /// every case.
        /// </summary>
        private static Vector3 ExtractDirection(MountModule mount,
            MovementInstructions instructions,
            float dt, MountModule.MovementType moveType,
            out float desiredYFacing)
        {
            desiredYFacing = mount.Animal.EGlobalOrientation.y;
            if (instructions[MovementFlag.LEFT])
            {
                desiredYFacing -=
                    dt * mount.Prototype.GetTurningSpeed(moveType);
            }
            else if (instructions[MovementFlag.RIGHT])
            {
                desiredYFacing +=
                    dt * mount.Prototype.GetTurningSpeed(moveType);
            }

            desiredYFacing = (desiredYFacing + 360.0f) % 360.0f;


            var motionDir =
                (Quaternion.Euler(0.0f, desiredYFacing, 0.0f) * Vector3.forward)
                .normalized;

            if (instructions[MovementFlag.BACK])
            {
                motionDir = -motionDir*0.5f;
            }
            else if (!instructions[MovementFlag.FORWARD])
            {
                motionDir = Vector3.zero;
            }
            return motionDir;
        }

        /// <summary>
        /// Handles IMMEDIATE_STOP, speed changes, walking and jumping on the ground, then moves the
        /// mount and chooses the next state from the collision result.
        /// </summary>
        private static void Move_Grounded(MountModule mount,
            MovementInstructions instructions, float dt, bool firstTime)
        {
            // Braking runs in the same step, so once a stop is requested the mount does not move
            // under the grounded rules.
            if (instructions[MovementFlag.IMMEDIATE_STOP])
            {
                BrakeFromGrounded(mount, MountMotionType.BREAKING, firstTime);
                Move_Grounded_Break(mount, instructions, dt);
                return;
            }

            //Speed Selection
            if (instructions[MovementFlag.MOUNT_FASTER] |
                instructions[MovementFlag.MOUNT_SLOWER])
            {
                ChangeAnimalSpeed(ref mount.Motion,
                    instructions[MovementFlag.MOUNT_FASTER],
                    mount.Prototype);
            }

            // Read after the speed change, so a faster or slower request takes effect in this same
            // step.
            var currentSpeedCategory =
                (MountModule.MovementType) mount.Motion.SpeedCategoryIndex;


            float yFacing;
            var motionDir = ExtractDirection(mount, instructions, dt,
                (MountModule.MovementType) mount.Motion.SpeedCategoryIndex,
                out yFacing);
            float desiredVelocityMagnitude =
                mount.Prototype.GetMoveSpeed(currentSpeedCategory);

            // Uses the same attribute-percentage scaling and SpeedHackMod multiplier as swimming.
            desiredVelocityMagnitude *=
                Mathf.Max(0.0f,
                    mount.Animal.GetAttributeValue(UnitAttribute._BEGIN) /
                    100.0f);

            if (mount.Rider != null)
            {
                desiredVelocityMagnitude *= mount.Rider.SpeedHackMod;
            }

            mount.Motion.Velocity = desiredVelocityMagnitude * motionDir;


            if (instructions[MovementFlag.JUMP])
            {
                // A jump from standstill (squared speed under 0.1) becomes a rear in place instead
                // of a leap.
                var starting_when_stopped = mount.Motion.Velocity.sqrMagnitude <
                                            0.1f;

                if (starting_when_stopped)
                {
                    mount.Motion.SpeedCategoryIndex = 0;
                    mount.Motion.Velocity = Vector3.zero;

                    // Animator parameters and the _OnRearEnd handler are set only when firstTime
                    // is true, so calls with firstTime false only change state and add no further
                    // handler.
                    if (firstTime)
                    {
                        mount.Animal.Script.Animation.m_Animator.SetFloat(
                            AnimatorNameHash.rearDirection, 0.5f);
                        mount.Rider.Script.Animations.Animator.SetFloat(
                            AnimatorNameHash.rearDirection, 0.5f);

                        mount.Animal.OnAnimationEvent +=
                            MountModule._OnRearEnd;
                    }

                    // Move leaves REARING untouched, so the mount stays put until something else
                    // changes the type.
                    mount.Motion.Type = MountMotionType.REARING;
                    return;
                }
                else
                {
                    float desiredHeight =
                        mount.Prototype.GetJumpHeight(
                            (MountModule.MovementType) mount.Motion
                                .SpeedCategoryIndex);
                    desiredHeight *=
                        Mathf.Max(0.0f,
                            mount.Animal.GetAttributeValue(
                                UnitAttribute._BEGIN) / 100.0f);
                    // Launch speed for the wanted height follows v = sqrt(2·h·Gravity). For
                    // example, h of 2 with Gravity 9.81 gives about 6.26 upward, which is added to
                    // the horizontal velocity.
                    mount.Motion.Velocity += Vector3.up *
                                             Mathf.Sqrt(2.0f * desiredHeight *
                                                        g.Constant
                                                            .Gravity);
                    mount.Rider.Script.Animations.SetJump();

                    mount.Animal.Script.Animation.m_Animator
                        .SetTrigger(AnimatorNameHash.jump);
                }
            }
            else
            {
                // Without a jump, the constant -4 push keeps the controller in contact with the
                // ground.
                mount.Motion.Velocity.y = -4.0f;
            }

            CollisionFlags result = 0;
            result = MoveAndUpdateWaterInfo(mount, dt);

            Turn(mount, yFacing, dt, instructions.Flags, 1.0f,
                TURN_MOUNTED_MAGIC_CONSTANT);

            // A jump always ends in FREE_FALL, even if the move still touched the ground.
            // Otherwise, losing ground contact does the same, and water takes the mount into
            // swimming.
            if ((result & CollisionFlags.CollidedBelow) == 0 ||
                instructions[MovementFlag.JUMP])
            {
                mount.Motion.Type = MountMotionType.FREE_FALL;
            }
            else if (
                mount.Motion.SwimInfo.ShouldSwim(mount.Entity.Position))
                EnterSwimMode(mount);
        }

        /// <summary>
        /// Leaves facing unchanged with an FPS camera. Otherwise PlayerMotor.AdjustFacing runs
        /// first. When only left or only right is held, its result is replaced by the yaw of
        /// motionDirXZ, whose y holds the world z component; a zero vector gives atan2(0, 0) = 0
        /// degrees.
        /// </summary>
        public static void AdjustFacing(MountModule mount,
            MovementInstructions instructions,
            Vector2 motionDirXZ, ref float desiredYFacing)
        {
            if (instructions[MovementFlag.IS_FPS_CAMERA])
            {
                return;
            }

            bool dirLeft = PlayerMotor.IsOnlyLeft(instructions.Flags);
            bool dirRight = PlayerMotor.IsOnlyRight(instructions.Flags);

            PlayerMotor.AdjustFacing(instructions, motionDirXZ,
                ref desiredYFacing);

            if (dirLeft || dirRight)
            {
                desiredYFacing =
                    (180.0f) / Mathf.PI *
                    Mathf.Atan2(motionDirXZ.x, motionDirXZ.y);
            }
        }
    }
}
