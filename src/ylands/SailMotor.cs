/*
 * Drives a boat across voxel water one frame at a time, with Move as the entry point. Move settles
 * the facing target, then Move_Swim builds a horizontal direction from the movement flags,
 * checking voxels ahead or behind, and a speed from the speed category, acceleration, mast count,
 * inertia and wind. Move_Swim adds a vertical velocity that pulls the hull toward the wave-raised
 * water surface, moves the controller and refreshes the swim info. Turn then applies yaw plus
 * timer-driven roll and pitch sway. Move finally measures the boat-relative travel velocity, which
 * the next frame's direction, wind and turning code reads back, and all state lives on the Boat
 * and its Script.Motion.
 */
using TerrainEngine;
namespace ylands
{
    using System;
    using UnityEngine;
    using VoxelTypes = global::VoxelTypes;

    /// <summary>
    /// Motor for boat physics and movement.
    /// </summary>
    internal static class SailMotor
    {
        /// <summary>
        /// Distance in world units used to probe the voxel just ahead of or behind the boat, and
        /// also how far a SHIP's probe point is lowered.
        /// </summary>
        private const float DIRECTION_OFFSET = 0.5f;
        /// <summary>
        /// Roll and pitch sway settings: times are the seconds one sway leg takes, and MAX/MIN
        /// bound the random target angle in degrees.
        /// </summary>
        private const float ROLL_TIME = 1.75f;
        private const float ROLL_TIME_MOVING = 0.97f;
        private const float ROLL_MAX = 1.5f;
        private const float ROLL_MIN = -1.5f;
        private const float PITCH_TIME = 2.33f;
        private const float PITCH_TIME_MOVING = 1.3f;
        private const float PITCH_MAX = 1.5f;
        private const float PITCH_MIN = -1.5f;

        /// <summary>
        /// Combines movement and swim updating into a single method.
        /// </summary>
        /// <param name="player">Player that controls the boat.</param>
        /// <param name="boat">Boat instance to move.</param>
        /// <param name="dt">Delta time in seconds.</param>
        /// <param name="shouldstop">Tells whether to stop the boat during movement.</param>
        /// <returns>Info about character controller collision.</returns>
        private static CollisionFlags MoveAndUpdateWaterInfo(Player player, Boat boat, float dt, bool shouldstop = false, float waterOffset = 0)
        {
            // Stays None when the controller is not moved this frame, so callers see no collision
            // in that case.
            CollisionFlags collisionFlags = CollisionFlags.None;
            if (boat.Script.Motion.Velocity != Vector3.zero && boat.Script.Controller.enabled)
            {
                // A boat with no controlling player moves regardless of CanMove.
                if (boat.CanMove || player == null)
                {
                    // Velocity is in units per second, so scaling by dt gives this frame's
                    // displacement.
                    collisionFlags = boat.Script.Controller.Move(dt * boat.Script.Motion.Velocity);

                    // Manually load data from transform because Unity does not update.
                    boat._LoadDataFromTransform();
                    if (player != null)
                    {
                        player._LoadDataFromTransform();
                    }
                }
            }

            // Update the water information, in case our motion put us a level swim. This should not thrash around
            // too much, and will be up-to-date by the time the player tries to swim / surface.  Note - this is calculated for
            // the bottom of the boat
            Vector3 boatBasePos = boat.Transform.position - boat.Transform.up * waterOffset * 3;
            // Swim info is refreshed even when no move happened, so the water depth and surface
            // level read in CalculateVelocityYAndWavesHeight stay current.
            SwimInfo.UpdateInfo(boat.World.Engine, boatBasePos, out boat.Script.Motion.SwimInfo);
            Vector3 travelVelocity = boat.Script.Motion.Velocity;
            var travelVelocity2D = new Vector2(travelVelocity.x, travelVelocity.z);
            // bMoving looks only at the horizontal part of the requested velocity, not at whether
            // the controller actually moved; Turn skips all turning and sway while it is false.
            boat.Script.Motion.bMoving = travelVelocity2D.magnitude > 0.05f;
            return collisionFlags;
        }

        /// <summary>
        /// Returns true only for a voxel with a nonzero id and nonzero volume that is not an opaque
        /// voxel holding more than 0.02 volume. A missing block or an empty voxel returns false, so
        /// the boat cannot sail out of loaded terrain or off the water.
        /// </summary>
        public static bool IsValidVoxelForSailing(Boat boat, TerrainEngine.WorldEngine engine, Vector3 position)
        {
            // A SHIP samples half a unit lower than the probe point.
            if (boat.Prototype.BoatType == BoatPrototype.Boat_Type.SHIP)
            {
                position -= Vector3.up * DIRECTION_OFFSET;
            }

            TerrainEngine.TerrainBlock block = engine.GetBlockFromWorldPosition(position);
            if (block != null)
            {
                VectorI3 voxelCoords = block.GetVoxelFromWorldPosition(position);
                float volume = 0f;
                byte voxelId = 0;
                // Fills voxelId and volume through the refs.
                block.GetByteAndFloat(voxelCoords.x, voxelCoords.y, voxelCoords.z, ref voxelId, ref volume, true);
                VoxelTypes voxelType = TerrainUtil.GetVoxelType(block, new VectorI3(voxelCoords.x, voxelCoords.y, voxelCoords.z));
                if (voxelType == VoxelTypes.OPAQUE && volume > 0.02f)
                {
                    return false;
                }
                else if (voxelId != 0 && volume != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the direction of the result matters, because Move_Swim normalizes it. FORWARD and
        /// BACK held together cancel to zero, and FORWARD together with forward inertia still gives
        /// plain forward.
        /// </summary>
        public static Vector3 ExtractDirectionVector(MovementInstructions instructions, float fixedFrameFacing, bool bSampleCamera, bool bAlsoVertical, Boat boat)
        {
            Quaternion unnormalizedMoveRotation = default(Quaternion);

            var fForwardDirection = unnormalizedMoveRotation * boat.Transform.forward;
            var engine = boat.World.Engine;

            // Work out the direction implied by the currently active direction flags, if any.
            var DesiredMoveDirection = Vector3.zero;
            // Each direction is added only when the voxel half a unit that way is sailable, so the
            // boat stops at shores and obstacles instead of driving into them.
            if (instructions[MovementFlag.FORWARD])
            {
                if (IsValidVoxelForSailing(boat, engine, boat.Position + boat.Transform.forward * DIRECTION_OFFSET))
                {
                    DesiredMoveDirection += fForwardDirection;
                }
            }

            if (instructions[MovementFlag.BACK])
            {
                if (IsValidVoxelForSailing(boat, engine, boat.Position - boat.Transform.forward * DIRECTION_OFFSET))
                {
                    DesiredMoveDirection -= fForwardDirection;
                }
            }

            // While coasting, the direction follows the sign of the forward travel speed measured
            // at the end of the previous Move, so the boat keeps drifting the way it was going.
            if (instructions[MovementFlag.VEHICLE_INERTIA])
            {
                var facingVelocity = boat.FacingRelativeTravelVelocity;
                if (facingVelocity.y > 0)
                {
                    if (IsValidVoxelForSailing(boat, engine, boat.Position + boat.Transform.forward * DIRECTION_OFFSET))
                    {
                        DesiredMoveDirection += fForwardDirection;
                    }
                }
                else if (facingVelocity.y < 0)
                {
                    if (IsValidVoxelForSailing(boat, engine, boat.Position - boat.Transform.forward * DIRECTION_OFFSET))
                    {
                        DesiredMoveDirection -= fForwardDirection;
                    }
                }
            }

            bool forward = instructions[MovementFlag.FORWARD];
            if (boat.Prototype.BoatType == BoatPrototype.Boat_Type.BASIC)
            {
                // Ends the move for the controlling vehicle unless autorun is on; this fires on
                // every frame a BASIC boat is steered.
                if ((boat.VehicleControls != null) && !CSingleton<CControls>.Instance.ActiveController.Autorun)
                {
                    boat.OnMoveEnd.Invoke();
                }

                SailBoatScript sail = boat.Script as SailBoatScript;
                // The sails are set from the FORWARD flag every call, so they drop as soon as
                // forward is released.
                sail.SetSails(forward);
            }

            // If both flags are set, FASTER wins, because it is passed as the step direction.
            if (instructions[MovementFlag.MOUNT_FASTER] || instructions[MovementFlag.MOUNT_SLOWER])
            {
                ChangeBoatSpeed(ref boat.Script.Motion, instructions[MovementFlag.MOUNT_FASTER], boat.Prototype, boat);
            }

            return DesiredMoveDirection;
        }

        /// <summary>
        /// Each call steps the speed category one place and starts a 5 second ramp from the current
        /// travel speed to the new category's speed. The call in ExtractDirectionVector passes
        /// boat.Script.Motion as state, so the target speed below reads the index just written.
        /// </summary>
        private static void ChangeBoatSpeed(ref MountMotorState state, bool next, BoatPrototype boatPrototype, Boat boat)
        {
            int speedCategoriesCount = 5;
            int changedIndex = state.SpeedCategoryIndex;

            boat.InitAccelerationSpeed = boat.TravelSpeed;
            // Clamped to the five categories 0 to 4; for example, stepping faster from 4 stays at
            // 4, but the ramp still restarts.
            changedIndex = Mathf.Clamp(changedIndex + (next ? 1 : -1), 0, speedCategoriesCount - 1);
            state.SpeedCategoryIndex = changedIndex;
            boat.ElapsedAccelerationTime = 0f;
            // Same speed formula as Move_Swim, so the ramp ends exactly at the speed Move_Swim
            // would use without acceleration.
            boat.TargetSpeed = boat.Prototype.GetMoveSpeed((ShipMovementType)boat.Script.Motion.SpeedCategoryIndex) * (boat.Prototype.MaxSpeed + boat.Prototype.MinSpeed) / 2;
            boat.AccelerationEndTime = 5.0f;
            boat.AccelerationTimer.Start(5.0f);
            boat.OnSailSpeedChange.Invoke();
        }

        private static void UpdateSpeedWithWind(Boat boat, ref float speed)
        {
            // A SHIP that is not going forward at least 0.2 units per second gets no wind effect
            // and no min/max clamp.
            if (boat.Prototype.BoatType == BoatPrototype.Boat_Type.SHIP && boat.FacingRelativeTravelVelocity.y < 0.2f)
            {
                return;
            }

            if (boat.Prototype.BoatType == BoatPrototype.Boat_Type.BASIC || boat.Prototype.BoatType == BoatPrototype.Boat_Type.SHIP)
            {
                // Get two vectors that move relative to wind manager
                float windAngle = Vector3.Angle(boat.Transform.forward, CSingleton<WindManager>.Instance.transform.forward);

                if (boat.Transform.eulerAngles.y < 0)
                {
                    // If wind is behind the boat, the speed should be increased (-> 2 times)
                    speed *= Mathf.Lerp(0.1f, 2f, Mathf.InverseLerp(0, 180, windAngle));
                }
                else
                {
                    // Scales speed by 2 when heading along the wind's forward axis, down to 0.1
                    // when facing straight against it; for example, a 90 degree angle gives 1.05.
                    speed *= Mathf.Lerp(2f, 0.1f, Mathf.InverseLerp(0, 180, windAngle));
                }

                // Any angle over 5 degrees adds a further 20 percent, so a 90 degree angle gives
                // 1.26 in total.
                if (windAngle > 5)
                {
                    speed *= 1.2f;
                }

                // Clamped into the prototype's speed range, so wind alone never stops the boat or
                // pushes it past MaxSpeed.
                speed = Mathf.Max(boat.Prototype.MinSpeed, speed);
                speed = Mathf.Min(speed, boat.Prototype.MaxSpeed);
            }
        }

        /// <summary>
        /// Speed scales linearly with the mast count, capped at MaxMastCountAffectingSpeed; for
        /// example, 3 masts with a cap of 2 doubles the speed, and no masts gives zero. With no
        /// mandatory parts recorded, speed is left unchanged.
        /// </summary>
        private static void UpdateMastCountSpeedAffection(Boat boat, ref float speed)
        {
            if (boat.MandatoryParts != null && boat.MandatoryParts.Count > 0)
            {
                int mastCount = boat.MandatoryParts[BoatPrototype.Boat_Part.MAST];
                mastCount = Mathf.Min(mastCount, boat.Prototype.MaxMastCountAffectingSpeed);
                mastCount = Mathf.Max(0, mastCount);
                speed *= mastCount;
            }
        }

        private static float CalculateVelocityYAndWavesHeight(Boat boat, MovementInstructions instructions, ref float waveOffset)
        {
            float velocityY = boat.Script.Motion.SwimYOffset;
            float time;
            // The wave time comes either from the shared simulation clock or from the
            // instructions, which lets a boat driven by instructions see the same waves the
            // instructions were made with.
            if (CSingleton<WaterSimulationTime>.Instance.BypassMovementInstructionTime)
            {
                time = CSingleton<WaterSimulationTime>.Instance.CurrentTime;
            }
            else
            {
                time = instructions.WaveSimulationTime;
            }

            // Waves are sampled 1.5 units below the entity position.
            waveOffset = WaterManager.Instance.GetWaveHeight(boat.Script.Entity.Position - Vector3.up * 1.5f, boat.Script.Motion.SwimInfo.WaterDepth, time);

            // SwimHeight is capped at 0.3 in Move_Swim before this call, so for a nonnegative
            // SwimHeight the wave weight is at least 0.7; for example, SwimHeight 0.3 and wave 1
            // raise the target by 0.35.
            float swimHeightOffset = 1f - boat.Script.Motion.SwimHeight;
            velocityY += waveOffset * 0.5f * swimHeightOffset;

            float actualHeight = boat.Position.y;
            float targetWaterHeight = boat.Script.Motion.SwimInfo.WaterSurfaceLevel + velocityY;
            float heightDifference = targetWaterHeight - actualHeight;

            // Sets ±5 degrees by whether the hull is below or above its target.
            // ProcessPitchMovement adds this to the next pitch target, tilting the bow with the
            // waves.
            boat.WavePitchOffset = heightDifference > 0 ? 5f : -5f;

            // The gap becomes a vertical speed that pulls the hull toward the target, stronger
            // downward. For example, a target 0.2 above gives 0.98 units per second up, and 0.2
            // below gives 1.4 down.
            heightDifference *= heightDifference > 0 ? 4.9f : 7f;

            return heightDifference;
        }

        private static void Move_Swim(Player player, Boat boat, MovementInstructions instructions, float dt)
        {
            // Apply angle
            float facingAngle = boat.Transform.eulerAngles.y; // in degrees
            // A zero direction stays zero after normalizing, so the boat gets no horizontal
            // velocity when nothing valid is requested.
            Vector3 dmd = ExtractDirectionVector(instructions, facingAngle, true, false, boat).normalized; // Desired move direction
            // The category's move factor times the midpoint of MinSpeed and MaxSpeed; for example,
            // Min 2 and Max 10 give the factor times 6.
            float movementSpeed = boat.Prototype.GetMoveSpeed((ShipMovementType)boat.Script.Motion.SpeedCategoryIndex) * (boat.Prototype.MaxSpeed + boat.Prototype.MinSpeed) / 2;

            // Boat is in acceleration state
            if (!boat.AccelerationTimer.HasExpired() && boat.AccelerationTimer.IsRunning())
            {
                boat.ElapsedAccelerationTime += dt;
                movementSpeed = Mathf.Lerp(boat.InitAccelerationSpeed, boat.TargetSpeed, boat.ElapsedAccelerationTime / boat.AccelerationEndTime);
            }

            UpdateMastCountSpeedAffection(boat, ref movementSpeed);

            if (player != null)
            {
                movementSpeed *= player.SpeedHackMod;
            }

            // Coasting fades speed to zero over LingeringTime; for example, 1 second into a 4
            // second linger keeps 75 percent. ElapsedInertiaTime grows by dt on every Move call.
            if (instructions[MovementFlag.VEHICLE_INERTIA])
            {
                movementSpeed = Mathf.Lerp(movementSpeed, 0f, boat.ElapsedInertiaTime / boat.VehicleControls.LingeringTime);
            }

            // Wind is applied last, so its min/max clamp bounds the result of every factor above.
            UpdateSpeedWithWind(boat, ref movementSpeed);

            // The vertical part is overwritten below, so only the horizontal part comes from the
            // direction and speed.
            boat.Script.Motion.Velocity = dmd * movementSpeed * 0.5f; // Desired move direction * speed

            boat.Script.Motion.SwimHeight = Mathf.Min(boat.Script.Motion.SwimHeight, 0.3f);

            // It won't change rotation the facing angle if it is not moving
            Vector3 dmdXZ = new Vector3(dmd.x, 0f, dmd.z);
            if (dmdXZ.sqrMagnitude > 0.1f && !instructions[MovementFlag.IS_FPS_CAMERA])
            {
                facingAngle = Mathf.Rad2Deg * Mathf.Atan2(dmdXZ.x, dmdXZ.z);
            }

            float waveOffset = 0f;
            // Must run after Velocity is assigned above, because assigning Velocity resets its y.
            boat.Script.Motion.Velocity.y = CalculateVelocityYAndWavesHeight(boat, instructions, ref waveOffset);

            // Only positive wave offsets lower the point where water info is sampled, by three
            // times the wave height along the boat's up axis.
            MoveAndUpdateWaterInfo(player, boat, dt, false, Math.Max(0, waveOffset));
        }

        /// <summary>
        /// The FPS camera flag always yields the camera yaw; otherwise the fixed-frame facing is
        /// used only when that flag is set.
        /// </summary>
        private static float SelectDesiredFacing(MovementInstructions instructions, float currentFixedFrameFacing)
        {
            if (instructions[MovementFlag.IS_FPS_CAMERA])
            {
                return instructions.CameraYaw_eulerY;
            }

            return instructions[MovementFlag.MOVE_RELATIVE_TO_FIXED_FRAME] ? currentFixedFrameFacing : instructions.CameraYaw_eulerY;
        }

        /// <summary>
        /// Applies the boat movement to the game object.
        /// </summary>
        /// <param name="boat">Boat instance to move.</param>
        /// <param name="instructions">MovementInstructions to interpret.</param>
        /// <param name="dt">Delta time in seconds to use.</param>
        public static void Move(Player player, Boat boat, MovementInstructions instructions, float dt, bool firstTime)
        {
            boat.ElapsedInertiaTime += dt;

            // Record the old position while the player is still at it. This is used to calc speed
            // at the end.
            Vector3 oldPos = boat.Position;
            float oldFacingdegrees = boat.EulerAngles.y; // degrees

            // Work out the fixed frame facing. Note that her we're deliberatly catching Vector3.zero and
            // NaN, so we can ignore strange but recoverable movement instruction values.
            if (!instructions[MovementFlag.MOVE_RELATIVE_TO_FIXED_FRAME])
            {
                // float.MinValue marks "unset". Clearing it when the flag is off makes the next
                // frame that sets the flag capture a fresh camera yaw.
                boat.Script.Motion.FixedFrameFacingY = float.MinValue;
            }
            else if (boat.Script.Motion.FixedFrameFacingY == float.MinValue)
            {
                boat.Script.Motion.FixedFrameFacingY = instructions.CameraYaw_eulerY;
            }

            float targetFixedFrameFacing = PlayerMotor.SelectDesiredFacing(instructions, boat.Script.Motion.FixedFrameFacingY);

            // Apply translation and turning.
            Move_Swim(player, boat, instructions, dt);
            Turn(boat, instructions, targetFixedFrameFacing, dt, instructions.Flags, boat.Script.Motion.bMoving);

            // Record the new position, then calculate speed based on the changed position.
            Vector3 newPos = boat.Transform.position;
            // Old X and Z with the new Y, so the distance and direction below are horizontal only,
            // and bobbing on waves does not count as travel.
            Vector3 posDiff = new Vector3(oldPos.x, newPos.y, oldPos.z);

            float travelDist = Vector3.Distance(posDiff, newPos);

            Vector3 travelDir = newPos - posDiff;
            // Rotating by minus the yaw turns the world displacement into boat-local axes. In the
            // result, x is sideways travel and y is forward travel, which ExtractDirectionVector,
            // UpdateSpeedWithWind and ManualRotation read on the next frame.
            Quaternion rot = Quaternion.AngleAxis(-boat.EulerAngles.y, Vector3.up);
            travelDir = rot * travelDir;
            boat.FacingRelativeTravelVelocity = new Vector2(travelDir.x, travelDir.z) / dt;

            // Calculate the extra animation speeds.
            boat.RelativeFacingChangeDegreesPerSecond = (boat.EulerAngles.y - oldFacingdegrees) / dt;
            // A speed ramp started by ChangeBoatSpeed begins from this measured horizontal speed.
            boat.TravelSpeed = travelDist / dt;
           
            if (boat.ControllingPlayer != null)
            {
                boat.Script.UpdateSailor(instructions[MovementFlag.VEHICLE_INERTIA]);
            }
        }

        /// <summary>
        /// Does nothing unless the boat is moving, so a stationary boat neither turns nor sways.
        /// With RotateWithMouse, the yaw follows the desired facing; otherwise LEFT and RIGHT
        /// rotate the transform directly.
        /// </summary>
        public static void Turn(Boat boat, MovementInstructions instructions, float desiredYFacing, float dt, MovementFlag flags, bool isMoving, float magicConstant = 16.0f)
        {
            if (!isMoving)
            {
                return;
            }

            Quaternion unmodifiedRotation = boat.Transform.rotation;

            if (boat.Prototype.RotateWithMouse)
            {
                Quaternion rotation = Quaternion.identity;
                Quaternion totalRotation = Quaternion.Euler(unmodifiedRotation.eulerAngles.x, desiredYFacing, unmodifiedRotation.eulerAngles.z);

                if ((flags & MovementFlag.ALIGN_FACING_SLOWLY) != 0)
                {
                    // Overrun protection.
                    float quaternionAngle = Mathf.Abs(Quaternion.Angle(unmodifiedRotation, totalRotation));
                    // Below 1 degree, the rotation snaps to the target, so the slerp does not
                    // creep toward it forever.
                    if (quaternionAngle < 1f)
                    {
                        rotation = totalRotation;
                    }
                    else
                    {
                        // The slerp fraction is dt times the constant times the coefficient; for
                        // example, 0.02 × 16 × 1 covers 32 percent of the remaining angle this
                        // frame.
                        rotation = Quaternion.Slerp(unmodifiedRotation, totalRotation, dt * magicConstant * boat.Prototype.RotationCoefficient);
                    }
                }
                else
                {
                    rotation = totalRotation;
                }

                // Roll and pitch replace the z and x angles of the chosen rotation, so yaw
                // steering and sway stay independent.
                rotation = ProcessRollMovement(boat, rotation, dt, isMoving);
                rotation = ProcessPitchMovement(boat, rotation, dt, isMoving);

                boat.Orientate(rotation, true);
            }
            else
            {
                if (instructions[MovementFlag.LEFT])
                {
                    // The forward and backward degree signs are swapped so the steering key keeps
                    // its sense when reversing.
                    ManualRotation(boat, -0.3f, 0.3f, dt, magicConstant, -1f);
                }
                else if (instructions[MovementFlag.RIGHT])
                {
                    ManualRotation(boat, 0.3f, -0.3f, dt, magicConstant, 1f);
                }
                else
                {
                    // The keyboard turning paths read ControllingPlayer; with no key held it may
                    // be absent.
                    boat.FacingDirection.x = 0;
                    if (boat.ControllingPlayer != null)
                    {
                        boat.ControllingPlayer.FacingRelativeTravelVelocity.x = 0;
                    }
                }

                // Re-applies the transform's current angles through Orientate after the direct
                // Rotate calls.
                boat.Orientate(boat.Transform.eulerAngles, true);
            }
        }

        private static void ManualRotation(Boat boat, float forwardDegrees, float backwardDegrees, float dt, float magicConstant, float facingRotationX)
        {
            if (boat.FacingRelativeTravelVelocity.y > 0)
            {
                // Turn rate scales with speed. For example, 0.3 × 0.02 × a speed of 5 × 16 × a
                // coefficient of 1 gives 0.48 degrees this frame.
                boat.Transform.Rotate(0, forwardDegrees * dt * boat.Script.Motion.Velocity.magnitude * magicConstant * boat.Prototype.RotationCoefficient, 0);
            }
            else
            {
                boat.Transform.Rotate(0, backwardDegrees * dt * boat.Script.Motion.Velocity.magnitude * magicConstant * boat.Prototype.RotationCoefficient, 0);
            }

            // Records the turn side, -1 for left and 1 for right, on both the boat and its
            // controlling player.
            boat.ControllingPlayer.FacingRelativeTravelVelocity.x = boat.FacingDirection.x = facingRotationX;
        }

        /// <summary>
        /// Sways the roll back and forth. Each time the timer ends, the roll snaps to the last
        /// target and a new random target is picked on the opposite side, then the roll is
        /// interpolated toward it over the sway time.
        /// </summary>
        private static Quaternion ProcessRollMovement(Boat boat, Quaternion rotation, float dt, bool isMoving)
        {
            float rollTime = boat.LastRollTime;

            if (boat.RandomRollTimer.HasExpired() || !boat.RandomRollTimer.IsRunning())
            {
                rotation = Quaternion.Euler(rotation.eulerAngles.x, rotation.eulerAngles.y, boat.LastRollOffset);
                boat.InitRoll = boat.LastRollOffset;

                // Between 1.5 - 0.75 or between -0.75 and -1.5
                if (boat.LastRollOffset == 0f)
                {
                    // The first target, from a zero offset, may fall anywhere in [-1.5, 1.5].
                    boat.LastRollOffset = UnityEngine.Random.Range(ROLL_MIN, ROLL_MAX);
                }
                else if (boat.LastRollOffset < 0)
                {
                    // After a negative target, the next lies in [0.75, 1.5]; after a positive one,
                    // it lies in [-1.5, -0.75].
                    boat.LastRollOffset = UnityEngine.Random.Range(ROLL_MAX * 0.5f, ROLL_MAX);
                }
                else
                {
                    boat.LastRollOffset = UnityEngine.Random.Range(-ROLL_MAX, ROLL_MIN * 0.5f);
                }

                if (isMoving)
                {
                    // Moving boats sway less and faster, at 75 percent amplitude over 0.97 instead
                    // of 1.75 seconds.
                    boat.LastRollOffset *= 0.75f;
                    boat.LastRollTime = rollTime = ROLL_TIME_MOVING;
                }
                else
                {
                    boat.LastRollTime = rollTime = ROLL_TIME;
                }

                boat.RandomRollTimer.Start(rollTime);
                boat.ElapsedRollTime = 0f;
            }
            else
            {
                boat.ElapsedRollTime += dt;

                // Lerp clamps its fraction, so the roll holds at the target if frames run past the
                // sway time.
                float rollMagnitude = Mathf.Lerp(boat.InitRoll, boat.LastRollOffset, boat.ElapsedRollTime / rollTime);

                rotation = Quaternion.Euler(rotation.eulerAngles.x, rotation.eulerAngles.y, rollMagnitude);
            }

            return rotation;
        }

        private static Quaternion ProcessPitchMovement(Boat boat, Quaternion rotation, float dt, bool isMoving)
        {
            float pitchTime = boat.LastPitchTime;

            // RefreshPitch forces a new pitch target at once, without waiting for the timer.
            if (boat.RandomPitchTimer.HasExpired() || !boat.RandomPitchTimer.IsRunning() || boat.RefreshPitch)
            {
                rotation = Quaternion.Euler(boat.LastPitchOffset, rotation.eulerAngles.y, rotation.eulerAngles.z);
                boat.InitPitch = boat.LastPitchOffset;

                // Between 1.5 - 0.75 or between -0.75 and -1.5
                if (boat.LastPitchOffset == 0)
                {
                    boat.LastPitchOffset = UnityEngine.Random.Range(PITCH_MIN, PITCH_MAX);
                }
                else if (boat.LastPitchOffset < 0)
                {
                    boat.LastPitchOffset = UnityEngine.Random.Range(PITCH_MAX * 0.5f, PITCH_MAX);
                }
                else
                {
                    boat.LastPitchOffset = UnityEngine.Random.Range(-PITCH_MAX, PITCH_MIN * 0.5f);
                }

                if (isMoving)
                {
                    boat.LastPitchOffset *= 0.75f;
                    boat.LastPitchTime = pitchTime = PITCH_TIME_MOVING;
                }
                else
                {
                    boat.LastPitchTime = pitchTime = PITCH_TIME;
                }

                // The wave tilt of ±5 is added after scaling. For example, a pick of 1.2 scaled to
                // 0.9 becomes 5.9, and since that target is positive, the next target is picked
                // negative.
                boat.LastPitchOffset += boat.WavePitchOffset;
                boat.RandomPitchTimer.Start(pitchTime);
                boat.ElapsedPitchTime = 0f;
                boat.RefreshPitch = false;
            }
            else
            {
                boat.ElapsedPitchTime += dt;

                // Interpolated from the last target to the new one, clamped like the roll.
                float pitchMagnitude = Mathf.Lerp(boat.InitPitch, boat.LastPitchOffset, boat.ElapsedPitchTime / pitchTime);

                rotation = Quaternion.Euler(pitchMagnitude, rotation.eulerAngles.y, rotation.eulerAngles.z);
            }

            return rotation;
        }
    }
}
