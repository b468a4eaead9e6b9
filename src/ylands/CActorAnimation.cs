/*
 * Drives a player character's Unity Animator from the attached Player's motion, held items, emotes
 * and status. OnModelAttached wires it to a Player: it subscribes to motion-type, attribute and
 * active-item callbacks, syncs the current state and hands the player to animator behaviours.
 * OnModelDetached removes those subscriptions. Each LateUpdate, on the master or for the local
 * player, it writes speed, direction, falling, landing and weather parameters. It also drives the
 * HipsMovement layer weight unless a jump, fall, flight or mount has taken it over through
 * _revertHipsMoverWeight. Every parameter write goes through the SetParams helpers, which mirror
 * it to the first-person animator for the local player.
 */
using System;
using UnityEngine;

namespace ylands
{
    public class CActorAnimation : MonoBehaviour
    {
        /// <summary>
        /// Set by OnModelAttached. LateUpdate and the parameter mirroring check it for null, while
        /// the Current* properties and the event handlers expect it to be set.
        /// </summary>
        private Player _attachedPlayer;
        /// <summary>
        /// _sound and _particle are fetched from the same GameObject in OnModelAttached and may be
        /// null, which HandleStep, ShowParticle and HandleLanding check.
        /// </summary>
        private CUnitSounds _sound;
        private CUnitParticle _particle;

        /// <summary>
        /// Fetched in Awake and set to null in OnModelDetached; LateUpdate and OnAnimatorIK stop
        /// early while it is null.
        /// </summary>
        public UnityEngine.Animator Animator
        {
            get;
            private set;
        }

        // this list is used to act according to mapping. Add to check.
        public void ToggleAnimationLoop(string loop_id, bool enabled)
        {
            // Loop keys map to bool parameters of the same name, so enabled switches a loop on or
            // off. Trigger keys fire the named trigger when enabled and fire the shared Interrupt
            // trigger when disabled; for example ToggleAnimationLoop("OneChop", false) sets
            // Interrupt. An empty key does nothing, and any other key is only logged as an error.
            switch (loop_id)
            {
                // loops
                case "UseLow":
                case "Use":
                case "PickUp":
                case "Eat":
                case "Chop":
                case "ChopDig":
                case "Drink":
                case "PushButton":
                case "ChopUpperBody":
                case "ShootingBow":
                case "Shoot":
                case "Fishing":
                case "Mount":
                case "Saw":
                case "SawVertical":
                case "Reload":
                case "HoldingWeapon":
                case "DigPick":
                case "DigShovel":
                case "RangedType":
                case "UseTorch":
                case "Drill":
                    SetBoolParam(loop_id, enabled);
                    break;

                // triggers
                case "OneChop":
                case "OneDig":
                case "HitMe":
                case "Feed":
                    if (enabled)
                    {
                        SetTrigger(loop_id);
                    }
                    else
                    {
                        SetTrigger("Interrupt");
                    }
                    break;

                case "":
                    break;

                default:
                    Debug.LogError("unknown animation key: " + loop_id);
                    break;
            }

            if (loop_id == "ShootingBow")
            {
                SetBoolParam(AnimatorNameHash.ShootingBow, enabled);
            }
        }


        /// <summary>
        /// Checks only layer 0, and the state name is prefixed with the Base Layer path, so
        /// IsAnimationPlaying("Jump") tests for Base Layer.Jump.
        /// </summary>
        public bool IsAnimationPlaying(string name)
        {
            return Animator.GetCurrentAnimatorStateInfo(0).IsName("Base Layer." + name);
        }

        public void HandleStep()
        {
            if (_sound != null)
            {
                _sound.PlayStepSound();
            }
        }

        public void ShowParticle(int foot)
        {
            // Footstep dust is suppressed while swimming. Foot 0 is the left foot and any other
            // value is the right.
            if (_particle != null && CurrentMotionType != MotionType.SWIM)
            {
                bool isLeft = foot == 0;
                _particle.ShowFootstepParticle(isLeft, false);
            }
        }

        // this function is called by the body from Animation
        public void HandleLanding()
        {
            // A landing while mounted plays neither the step sound nor the particle. Otherwise
            // both play, with the particle shown through the parameterless overload.
            if (!_attachedPlayer.IsMounted())
            {
                HandleStep();
                if (_particle != null)
                {
                    _particle.ShowFootstepParticle();
                }
            }
        }

        /// <summary>
        /// Subscribed to the player's motion-type change callback. OnModelAttached also calls it
        /// once with the same type for both arguments, to bring the animator in line with the
        /// current motion.
        /// </summary>
        private void OnMotionTypeChanged(MotionType previous, MotionType current)
        {
            // Landed stays armed only while walking; any other motion clears a pending Landed
            // trigger.
            if (current != MotionType.WALK)
            {
                Animator.ResetTrigger(AnimatorNameHash.Landed);
            }

            // landing
            if (previous == MotionType.FREE_FALL)
            {
                // Only a fall that ends in swimming or walking counts as a landing, and OnFallEnd
                // then acts only if the player's current type is WALK.
                if (current == MotionType.SWIM || current == MotionType.WALK)
                {
                    OnFallEnd(current);
                }
            }

            // Each motion flag is recomputed from the new type, so a flag left over from the
            // previous type is cleared.
            SetBoolParam(AnimatorNameHash.IsSwimming, current == MotionType.SWIM);

            UpdateFallingAnimation(current == MotionType.FREE_FALL);
            UpdateFlyingAnimation(current == MotionType.FLY);
            UpdateMountAnim();

            // Play Attach item anim
            _attachedPlayer.SetupHoldingActiveItem();
        }

        /// <summary>
        /// Plays landing feedback and clears _revertHipsMoverWeight, which hands the HipsMovement
        /// layer weight back to LateUpdate after a jump or fall zeroed it. It checks
        /// CurrentMotionType from the player rather than its argument.
        /// </summary>
        private void OnFallEnd(MotionType currentMotionType)
        {
            if (CurrentMotionType == MotionType.WALK)
            {
                HandleLanding();

                _revertHipsMoverWeight = false;
            }
        }

        /// <summary>
        /// Unity passes whether the application has focus, so this branch runs when focus is lost.
        /// For the player equal to g.Player it ends a bow draw: the loop is turned off, the ranged
        /// release callback fires and RangedPrepareStart is reset to -1.
        /// </summary>
        private void OnApplicationFocus(bool paused)
        {
            if (paused == false)
            {
                if (_attachedPlayer != null)
                {
                    if (g.Player == _attachedPlayer)
                    {
                        ToggleAnimationLoop("ShootingBow", false);
                        _attachedPlayer.Callbacks.OnRangedRelease(_attachedPlayer.ActiveRangedWeapon);
                        _attachedPlayer.RangedPrepareStart = -1f;
                    }
                }
            }
        }

        public void OnAnimEventSoundPlay(string eventName)
        {
            // Sound events are forwarded to the script of the vehicle the player is using, and
            // dropped when there is no vehicle.
            if (_attachedPlayer.UsedVehicle != null)
            {
                _attachedPlayer.UsedVehicle.Script.PlaySpecialSound(eventName);
            }
        }

        public void OnSpecialEvent(string eventName)
        {
            // Forwards the event name to the CUnitSounds component fetched at attach time.
            _sound.OnAnimEventSoundPlay(eventName);
        }

        /// <summary>
        /// These read-only views read from the attached player on each access, so they need
        /// OnModelAttached to have run.
        /// </summary>
        MotionType CurrentMotionType
        {
            get
            {
                return _attachedPlayer.Motion.Type;
            }
        }

        float CurrentMotionSpeed
        {
            get
            {
                return _attachedPlayer.TravelSpeed;
            }
        }

        public Vector2 CurrentMotionFlatVelocity
        {
            get
            {
                return _attachedPlayer.FacingRelativeTravelVelocity;
            }
        }

        bool IsCurrentlySwimming
        {
            get
            {
                return _attachedPlayer.Motion.SwimInfo.ActorBellyInWater;
            }
        }

        /// <summary>
        /// Blend weights for the held-item hand IK in OnAnimatorIK. A weight of 0 keeps the
        /// animated pose and 1 fully reaches the IK target.
        /// </summary>
        [Range(0, 1)]
        public float WeaponPositionIKWeight = 0.15f;

        [Range(0, 1)]
        public float WeaponRotationIKWeight = 0.75f;

        /// <summary>
        /// Offsets for the IK hand target, measured along the aim direction, the flat right vector
        /// and world up, then scaled by localScale.x.
        /// </summary>
        [Range(0, 20)]
        public float WeaponPositionIKRightOffset = 0.35f;
        [Range(0, 20)]
        public float WeaponPositionIKUpOffset = 1.35f;
        [Range(0, 20)]
        public float WeaponPositionIKForwardOffset = 0.3f;

        /// <summary>
        /// Item posed in the hand by OnAnimatorIK when the player has no active item to hold.
        /// </summary>
        public Item StarterSceneEquipHandItem
        { get; set; }

        /// <summary>
        /// Unity's IK callback. A hand is posed only for an item whose prototype uses
        /// CameraDirection pointing IK. That item is the player's active item, which while flying
        /// also needs the FLYING passive skill, or else StarterSceneEquipHandItem with a fixed
        /// direction. Otherwise the IK weights of both hands drop to 0, so the animation alone
        /// drives them.
        /// </summary>
        void OnAnimatorIK()
        {
            if (Animator == null) return;

            bool foundWeaponToHold = false;
            // No item is taken from the player while g.IsCleaningUp is set or before a player is
            // attached.
            if (!g.IsCleaningUp && _attachedPlayer != null)
            {
                foundWeaponToHold = _attachedPlayer.ActiveItem != null;
                if (_attachedPlayer.Motion.Type == MotionType.FLY)
                {
                    foundWeaponToHold = foundWeaponToHold && _attachedPlayer.HasPassiveSkill(PlayerAttribute.FLYING);
                }
            }

            Vector3 pointingDirection = Vector3.zero;
            Item weaponHeld = null;
            Quaternion iKTargetRotation = Quaternion.identity;
            if (foundWeaponToHold)
            {
                pointingDirection = _attachedPlayer.AimDirection;
                weaponHeld = _attachedPlayer.ActiveItem;
                iKTargetRotation = Quaternion.LookRotation(pointingDirection);
            }
            else if (StarterSceneEquipHandItem != null)
            {
                // Fixed pose for StarterSceneEquipHandItem: up plus 3 times forward plus 0.5 times
                // right, normalized, with the hand rotated to look down and forward.
                pointingDirection = Vector3.up + transform.forward * 3 + transform.right * 0.5f;
                pointingDirection.Normalize();
                weaponHeld = StarterSceneEquipHandItem;
                iKTargetRotation = Quaternion.LookRotation(Vector3.down + transform.forward);
                foundWeaponToHold = true;
            }

            // Both branches set weaponHeld whenever foundWeaponToHold is true, so the
            // short-circuit keeps Prototype from being read on a null item.
            foundWeaponToHold = foundWeaponToHold && weaponHeld.Prototype.EquipPointingIK == ItemPrototype.PointingIK.CameraDirection;

            if (foundWeaponToHold)
            {
                bool hasAlternativeParent = weaponHeld.Prototype.EquipAlternativeParent;
                // Items with EquipAlternativeParent are held in the left hand, so the side offset
                // is mirrored below.
                AvatarIKGoal avatarIKGoal = hasAlternativeParent ? AvatarIKGoal.LeftHand : AvatarIKGoal.RightHand;

                Animator.SetIKPositionWeight(avatarIKGoal, WeaponPositionIKWeight);
                Animator.SetIKRotationWeight(avatarIKGoal, WeaponRotationIKWeight);

                Vector3 forward = pointingDirection;
                // Right is taken from the forward vector flattened onto the ground, so pitch does
                // not tilt it. Facing (0,0,1) gives Cross((0,0,1),(0,-1,0)) = (1,0,0).
                Vector3 right = Vector3.Cross(new Vector3(transform.forward.x, 0, transform.forward.z), Vector3.down).normalized;
                if (hasAlternativeParent) right = -right;
                // With the default offsets, aiming along (0,0,1) while facing +z at scale 1 gives
                // (0.35, 1.35, 0.3) from the character position.
                Vector3 localOffset = forward * WeaponPositionIKForwardOffset + right * WeaponPositionIKRightOffset + Vector3.up * WeaponPositionIKUpOffset;

                Animator.SetIKPosition(avatarIKGoal, transform.position + localOffset * transform.localScale.x);

                Animator.SetIKRotation(avatarIKGoal, iKTargetRotation);
            }
            else
            {
                Animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0f);
                Animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0f);
                Animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0f);
                Animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0f);
            }
        }

        public void PlayRandomHitAnim()
        {
            // Random.Range with ints excludes the upper bound, so HitAnimType is 0 or 1 before
            // HitMe fires.
            SetIntParam(AnimatorNameHash.HitAnimType, UnityEngine.Random.Range(0, 2));
            ToggleAnimationLoop("HitMe", true);
        }

        public void PlayDeathAnim()
        {
            // Rebinds an uninitialized animator first; Revive clears the Dead bool again.
            if (!EnsureInited())
            {
                return;
            }
            SetBoolParam("Dead", true);
        }

        public void PlayEmote(PlayerEmote emote)
        {
            // Only one emote bool is kept true: the previous emote is cleared before the new one
            // is set, and the new hash is stored for CancelEmote.
            if (_emoteIsActive)
            {
                CancelEmote();
            }

            _activeEmoteHash = GetEmoteName(emote).ToInt();
            SetBoolParam(GetEmoteName(emote), true);
            _emoteIsActive = true;
        }

        public void OnCallHorseEnd()
        {
            _attachedPlayer.OnAnimationEvent(_attachedPlayer, "OnCallHorseEnd");
        }

        public void OnMishapEnd()
        {
            _attachedPlayer.OnAnimationEvent(_attachedPlayer, "OnMishapEnd");
            // After the mishap event is reported, StateOverride is reset to 0.
            SetFloatParam(AnimatorNameHash.StateOverride, 0);
        }

        public void OnBrakeEnd()
        {
            _attachedPlayer.OnAnimationEvent(_attachedPlayer, "OnBrakeEnd");
            SetBoolParam(AnimatorNameHash.Braking, false);
        }

        /// <summary>
        /// Indexed by the PlayerEmote value, so its order must follow that enum. It has six
        /// entries, and an emote value outside 0 to 5 throws IndexOutOfRangeException in
        /// GetEmoteName.
        /// </summary>
        static AnimatorNameHash[] _emoteToParameter = new AnimatorNameHash[]
        {
            AnimatorNameHash.Emote01,
            AnimatorNameHash.Emote02,
            AnimatorNameHash.Emote03,
            AnimatorNameHash.Emote04,
            AnimatorNameHash.Emote05,
            AnimatorNameHash.Emote06,
        };

        static AnimatorNameHash GetEmoteName(PlayerEmote emote)
        {
            return _emoteToParameter[(int)emote];
        }

        public void Revive()
        {
            SetBoolParam("Dead", false);
        }

        /// <summary>
        /// Blend settings for GetRunanimationBlendVector. There, the step per frame is
        /// Time.deltaTime / _runAnimationFadeIn when _fadeRunAnimation is true.
        /// </summary>
        public float _runAnimationFadeIn = 0.2f;
        public float _runAnimationFadeOut = 0.2f;
        public bool _fadeRunAnimation = true;

        /// <summary>
        /// Index of the HipsMovement animator layer, looked up in Awake.
        /// </summary>
        int _hipsMoverLayerId;

        /// <summary>
        /// Whether an emote bool is set, and the parameter hash of that emote, so CancelEmote can
        /// clear it.
        /// </summary>
        private bool _emoteIsActive;
        private int _activeEmoteHash;

        /// <summary>
        /// Starts at -1, a value UpdateWeatherParam never computes, so the first call always writes
        /// the parameter.
        /// </summary>
        float _lastWeatherParam = -1;

        /// <summary>
        /// Blend vector returned by the previous GetRunanimationBlendVector call, moved toward the
        /// target each frame.
        /// </summary>
        private Vector2 _lastBlendFactor;
        /// <summary>
        /// Ground within this distance below the player counts as landed, for both the falling
        /// raycast and the landing sphere cast.
        /// </summary>
        const float kLandingHeight = 0.35f;

        /// <summary>
        /// Moves the blend toward motionVelocity by delta times Clamp(deltaTime / fadeIn, 0, delta
        /// magnitude). With deltaTime 0.02 and fadeIn 0.2 the factor is 0.1, so a change from (0,0)
        /// to (0,1) first moves to (0,0.1). When the delta magnitude is below the factor, say 0.05,
        /// the factor becomes 0.05.
        /// </summary>
        Vector2 GetRunanimationBlendVector(float speed, Vector2 motionVelocity)
        {
            if (_fadeRunAnimation)
            {
                Vector2 current = _lastBlendFactor;
                Vector2 delta = motionVelocity - current;
                float magnitude = delta.magnitude;

                _lastBlendFactor = current + delta * Mathf.Clamp(Time.deltaTime / _runAnimationFadeIn, 0, magnitude);

                return _lastBlendFactor;
            }

            return motionVelocity;
        }

        /// <summary>
        /// Writes speed and the raw flat velocity, then derives direction bools with a 0.1 dead
        /// zone. A side direction is kept only when there is no forward or backward component:
        /// (0.5, 0.3) sets only DirForwards, while (0.5, 0.05) sets only DirHorizontalRight.
        /// </summary>
        private void UpdateAnimationLocalOrMaster()
        {
            float speed = CurrentMotionSpeed;
            Vector2 motionVelocity = CurrentMotionFlatVelocity;

            SetFloatParam(AnimatorNameHash.Speed, speed);
            SetFloatParam(AnimatorNameHash.DirVertical, motionVelocity.y);
            SetFloatParam(AnimatorNameHash.DirHorizontal, motionVelocity.x);

            bool dirForwards = motionVelocity.y > 0.1;
            bool dirBackwards = motionVelocity.y < -0.1;
            bool dirHorizontalLeft = motionVelocity.x < -0.1;
            bool dirHorizontalRight = motionVelocity.x > 0.1;

            if (_attachedPlayer.TravelSpeed > 0 && !dirForwards)
            {
                dirForwards = false;
            }

            dirHorizontalLeft = dirHorizontalLeft && !(dirForwards || dirBackwards);
            dirHorizontalRight = dirHorizontalRight && !(dirForwards || dirBackwards);

            SetBoolParam(AnimatorNameHash.DirForwards, dirForwards);
            SetBoolParam(AnimatorNameHash.DirBackwards, dirBackwards);
            SetBoolParam(AnimatorNameHash.DirHorizontalLeft, dirHorizontalLeft);
            SetBoolParam(AnimatorNameHash.DirHorizontalRight, dirHorizontalRight);

            // Any movement or action bool just written ends a running emote.
            if (_emoteIsActive)
            {
                TryToCancelEmote();
            }
            if (!_attachedPlayer.IsMounted())
            {
                // this has to be inside the "if" due to mounting because input synchronization order
                UpdateFallingAnimation(CurrentMotionType == MotionType.FREE_FALL);

                CheckLandParameter();
            }
            UpdateWeatherParam();
        }

        // called in update
        void UpdateWeatherParam()
        {
            float param = 0.0f;

            // Cold takes priority: 1 means a hypothermia stage is active, 0.5 an overheat stage,
            // 0 neither. The value is only written when it changes.
            if (_attachedPlayer.GetStateStage(YUnitState.HYPOTHERMIA).Idx >= 1)
            {
                param = 1.0f;
            }
            else if (_attachedPlayer.GetStateStage(YUnitState.OVERHEAT).Idx >= 1)
            {
                param = 0.5f;
            }

            if (param != _lastWeatherParam)
            {
                _lastWeatherParam = param;
                SetFloatParam(AnimatorNameHash.StormOrFlooded, param);
            }
        }

        /// <summary>
        /// Fires the Landed trigger once, while it is not already set. When the motion type is WALK
        /// (the local isSwimming) it fires at once. During FREE_FALL it fires only while the player
        /// is not rising and a sphere cast against terrain and static interactive layers finds
        /// ground within kLandingHeight.
        /// </summary>
        void CheckLandParameter()
        {
            bool isSwimming = _attachedPlayer.Motion.Type == MotionType.WALK;
            bool isFalling = _attachedPlayer.Motion.Type == MotionType.FREE_FALL;

            if (isSwimming || isFalling)
            {
                if (!Animator.GetBool(AnimatorNameHash.Landed))
                {
                    if (isSwimming)
                    {
                        SetTrigger(AnimatorNameHash.Landed);
                    }
                    else if (_attachedPlayer.Motion.Velocity.y <= 0)
                    {
                        RaycastHit hit;
                        // The sphere starts just above the centre of the controller's lower
                        // sphere. With center.y 1, height 2 and radius 0.3 the offset is 0.3, so
                        // the cast begins 0.35 above Position with radius 0.3, reaches 0.4 down
                        // and counts hits at distance 0.35 or less.
                        Vector3 start = _attachedPlayer.Position + Vector3.up * (_landingSphereOriginOffsetY + 0.05f);
                        Vector3 direction = Vector3.down;
                        float maxDistance = 0.4f;
                        int layerMask = g.Constant.LayerTerrainMask | g.Constant.MaskAllStaticInteractive;

                        if (Physics.SphereCast(start, _landingSphereCastRadius, direction, out hit, maxDistance, layerMask, QueryTriggerInteraction.Ignore))
                        {
                            if (hit.distance <= kLandingHeight)
                            {
                                SetTrigger(AnimatorNameHash.Landed);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// These animation-event handlers report their own name to the player's OnAnimationEvent.
        /// </summary>
        public void MountEnd()
        {
            _attachedPlayer.OnAnimationEvent(_attachedPlayer, "MountEnd");
        }

        public void DismountEnd()
        {
            _attachedPlayer.OnAnimationEvent(_attachedPlayer, "DismountEnd");
        }

        void FeedAnimEnd()
        {
            _attachedPlayer.OnAnimationEvent(_attachedPlayer, "FeedAnimEnd");
        }

        /// <summary>
        /// Falling counts only while the player is descending and no collider lies within
        /// kLandingHeight straight below the player's position, using the default raycast layers. A
        /// real fall at a speed below 0.1 zeroes the HipsMovement layer and sets
        /// _revertHipsMoverWeight, so LateUpdate stops restoring it.
        /// </summary>
        void UpdateFallingAnimation(bool bFalling)
        {
            if (bFalling)
            {
                if (_attachedPlayer.Motion.Velocity.y >= 0 || Physics.Raycast(new Ray(_attachedPlayer.Position, Vector3.down), kLandingHeight))
                {
                    bFalling = false;
                }
            }
            if (bFalling)
            {
                float speed = Animator.GetFloat(AnimatorNameHash.Speed);
                if (speed < 0.1f)
                {
                    Animator.SetLayerWeight(_hipsMoverLayerId, 0f);
                    _revertHipsMoverWeight = true;
                }
            }
            SetBoolParam(AnimatorNameHash.Falling, bFalling);
        }

        /// <summary>
        /// Reads the animator's current bools, which UpdateAnimationLocalOrMaster has just written
        /// for direction. Walking, drawing a bow, swimming, falling or flying therefore ends an
        /// emote.
        /// </summary>
        void TryToCancelEmote()
        {
            if (Animator.GetBool(AnimatorNameHash.DirForwards) || Animator.GetBool(AnimatorNameHash.DirBackwards) || Animator.GetBool(AnimatorNameHash.DirHorizontalLeft) || Animator.GetBool(AnimatorNameHash.DirHorizontalRight) ||
                Animator.GetBool(AnimatorNameHash.ShootingBow) || Animator.GetBool(AnimatorNameHash.IsSwimming) || Animator.GetBool(AnimatorNameHash.Falling) || Animator.GetBool(AnimatorNameHash.IsFlying) || Animator.GetBool(AnimatorNameHash.IsFlyingFlyingSkill))
            {
                CancelEmote();
            }
        }

        /// <summary>
        /// Clears the bool of the emote stored by PlayEmote.
        /// </summary>
        public void CancelEmote()
        {
            SetBoolParam(_activeEmoteHash, false);
            _emoteIsActive = false;
        }

        /// <summary>
        /// The FLYING attribute is read only while flying, so when not flying both flying bools
        /// clear. Flight at a speed below 0.1 zeroes the HipsMovement layer, as a fall does.
        /// </summary>
        public void UpdateFlyingAnimation(bool bFlying)
        {
            float flyingSkill = 0f;
            if (bFlying) flyingSkill = _attachedPlayer.GetAttributeValue(PlayerAttribute.FLYING);
            UpdateFlyingAnimation(bFlying, flyingSkill);

            if (bFlying)
            {
                float speed = Animator.GetFloat(AnimatorNameHash.Speed);
                if (speed < 0.1f)
                {
                    Animator.SetLayerWeight(_hipsMoverLayerId, 0f);
                    _revertHipsMoverWeight = true;
                }
            }
        }

        /// <summary>
        /// While mounted and near standstill, the HipsMovement layer is zeroed and kept out of
        /// LateUpdate's control.
        /// </summary>
        public void UpdateMountAnim()
        {
            if (_attachedPlayer.IsMounted())
            {
                float speed = Animator.GetFloat(AnimatorNameHash.Speed);
                if (speed < 0.1f)
                {
                    Animator.SetLayerWeight(_hipsMoverLayerId, 0f);
                    _revertHipsMoverWeight = true;
                }
            }
        }

        /// <summary>
        /// Splits flight into two exclusive bools. An attribute of 0 or below with bFlying sets
        /// IsFlying, above 0 sets IsFlyingFlyingSkill, and bFlying false clears both. Exceptions
        /// from the parameter writes are logged rather than thrown.
        /// </summary>
        void UpdateFlyingAnimation(bool bFlying, float playerAttributeFlyingValue)
        {
            try
            {
                SetBoolParam(AnimatorNameHash.IsFlying, playerAttributeFlyingValue <= 0 && bFlying);
                SetBoolParam(AnimatorNameHash.IsFlyingFlyingSkill, playerAttributeFlyingValue > 0 && bFlying);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Sets both the bool form and a 1 or 0 float form of first-person mode.
        /// </summary>
        public void EnableFpsCameraAnimations(bool fps)
        {
            SetBoolParam(AnimatorNameHash.FPSCamAttached, fps);
            SetFloatParam(AnimatorNameHash.FPSMode, fps ? 1f : 0f);
        }

        /// <summary>
        /// Reads the Animator and a CharacterController from the same GameObject; the controller
        /// must exist. centerToBottom is center.y minus height/2 plus radius, the height of the
        /// capsule's lower sphere centre, which CheckLandParameter uses.
        /// </summary>
        private void Awake()
        {
            Animator = GetComponent<UnityEngine.Animator>();

            CharacterController controller = GetComponent<CharacterController>();
            float centerToBottom = 0;
            centerToBottom += controller.center.y;
            centerToBottom -= controller.height / 2;
            centerToBottom += controller.radius;
            _landingSphereOriginOffsetY = centerToBottom;
            _landingSphereCastRadius = controller.radius;

            _hipsMoverLayerId = Animator.GetLayerIndex("HipsMovement");

        }

        /// <summary>
        /// Rebinds the Animator when it has not initialized yet, then returns true.
        /// </summary>
        bool EnsureInited()
        {
            if (!Animator.isInitialized)
            {
                Animator.Rebind();
            }
            return true;
        }

        /// <summary>
        /// JumpAnimType is 0 or 1 at random. The jump zeroes the HipsMovement layer and holds it
        /// until a walking landing clears _revertHipsMoverWeight in OnFallEnd.
        /// </summary>
        public void SetJump()
        {
            SetIntParam(AnimatorNameHash.JumpAnimType, UnityEngine.Random.Range(0, 2));
            SetTrigger(AnimatorNameHash.Jump);
            Animator.SetLayerWeight(_hipsMoverLayerId, 0f);
            _revertHipsMoverWeight = true;
        }

        /// <summary>
        /// Subscribes to the player's callbacks, syncs the melee type and the motion state, turns
        /// off root motion and gives the player to the animator behaviours. OnModelDetached removes
        /// the subscriptions.
        /// </summary>
        public void OnModelAttached(Player attachedPlayer)
        {
            if (!EnsureInited())
            {
                return;
            }
            _attachedPlayer = attachedPlayer;

            _attachedPlayer.Callbacks.OnAttributeValueChange += OnAttributeValueChanged;
            _attachedPlayer.Callbacks.OnMotionTypeChange += OnMotionTypeChanged;
            _attachedPlayer.Callbacks.OnActiveItemChanged += SynchronizeMeleeAnimationTypeWithWeapon;
            SynchronizeMeleeAnimationTypeWithWeapon(_attachedPlayer.ActiveItem);

            OnMotionTypeChanged(_attachedPlayer.Motion.Type, _attachedPlayer.Motion.Type);

            Animator.applyRootMotion = false;

            _sound = GetComponent<CUnitSounds>();
            _particle = GetComponent<CUnitParticle>();

            SetupBehaviours();
        }

        /// <summary>
        /// Only a FLYING change matters; it re-splits the flying bools using the new value.
        /// </summary>
        private void OnAttributeValueChanged(PlayerAttribute attribute, float value)
        {
            if (attribute == PlayerAttribute.FLYING)
            {
                UpdateFlyingAnimation(_attachedPlayer.Motion.Type == MotionType.FLY, value);
            }
        }

        public int ActiveEmotes
        { get; set; }

        /// <summary>
        /// Gives the attached player to every LockShooting, HideWeapon and SwitchToThirdPersonCam
        /// behaviour on the animator.
        /// </summary>
        void SetupBehaviours()
        {
            var lockShooting = Animator.GetBehaviours<LockShooting>();
            foreach (var shooting in lockShooting)
            {
                shooting.Player = _attachedPlayer;
            }

            var armour = Animator.GetBehaviours<HideWeapon>();
            foreach (var armor in armour)
            {
                armor.Player = _attachedPlayer;
            }

            var cam = Animator.GetBehaviours<SwitchToThirdPersonCam>();
            foreach (var c in cam)
            {
                c.Player = _attachedPlayer;
            }
        }

        /// <summary>
        /// Nulling Animator makes LateUpdate and OnAnimatorIK return early from then on.
        /// </summary>
        public void OnModelDetached(Player attachedPlayer)
        {
            // All three player handlers are removed here.
            Animator = null;
            _attachedPlayer.Callbacks.OnAttributeValueChange -= OnAttributeValueChanged;
            _attachedPlayer.Callbacks.OnActiveItemChanged -= SynchronizeMeleeAnimationTypeWithWeapon;
            _attachedPlayer.Callbacks.OnMotionTypeChange -= OnMotionTypeChanged;
        }

        /// <summary>
        /// A negative animation picks MeleeIndex 0 or 1 at random, and a non-negative one is used
        /// as given. A melee attack also ends any running emote.
        /// </summary>
        public void Melee(int animation = -1)
        {
            animation = animation >= 0 ? animation : UnityEngine.Random.Range(0, kMeleeAttackVariations);
            SetIntParam(AnimatorNameHash.MeleeIndex, animation);
            SetTrigger(AnimatorNameHash.Melee);

            if (_emoteIsActive)
            {
                CancelEmote();
            }
        }

        /// <summary>
        /// Stored in the animator's MeleeType integer rather than in a field, so the getter reports
        /// what the animator holds.
        /// </summary>
        public MeleeAttackAnimationType MeleeAnimationType
        {
            get { return (MeleeAttackAnimationType)Animator.GetInteger(AnimatorNameHash.MeleeType); }
            private set { SetIntParam(AnimatorNameHash.MeleeType, (int)value); }
        }

        /// <summary>
        /// Runs on attach and whenever the active item changes. ActiveItem is 1 with an item and 0
        /// without. Only items with WeaponDamage above 0 change the melee type: a prototype
        /// override wins, otherwise Crushing gives Blunt, Piercing gives Pierce and any other
        /// damage type stays Default.
        /// </summary>
        private void SynchronizeMeleeAnimationTypeWithWeapon(Item activeItem)
        {
            SetFloatParam(AnimatorNameHash.ActiveItem, activeItem == null ? 0 : 1);

            MeleeAttackAnimationType animType = MeleeAttackAnimationType.Default;

            if (activeItem != null && activeItem.Prototype.WeaponDamage > 0)
            {
                var meleeOverrideProperty = activeItem.Prototype.MeleeAnimationOverride;
                if (meleeOverrideProperty.HasValue)
                {
                    animType = meleeOverrideProperty.Value;
                }
                else
                {
                    switch (activeItem.Prototype.WeaponDamageType)
                    {
                        case DamageType.Crushing:
                            animType = MeleeAttackAnimationType.Blunt;
                            break;
                        case DamageType.Piercing:
                            animType = MeleeAttackAnimationType.Pierce;
                            break;
                    }
                }
            }

            MeleeAnimationType = animType;
        }

        #region SetParams

        /// <summary>
        /// Each setter below checks EnsureInited and writes the body animator. When a camera
        /// manager exists and the attached player is local, it writes the same value to the
        /// first-person animator so both stay in step.
        /// </summary>
        public void SetBoolParam(int hashId, bool value)
        {
            if (!EnsureInited())
            {
                return;
            }
            Animator.SetBool(hashId, value);
            if (g.CameraMgr != null && _attachedPlayer != null && _attachedPlayer.IsLocal)
            {
                g.CameraMgr.FirstPersonCam.FPSAnimator.SetBool(hashId, value);
            }
        }

        public void SetBoolParam(AnimatorNameHash hash, bool value)
        {
            if (!EnsureInited())
            {
                return;
            }
            Animator.SetBool(hash, value);
            if (g.CameraMgr != null && _attachedPlayer != null && _attachedPlayer.IsLocal)
            {
                g.CameraMgr.FirstPersonCam.FPSAnimator.SetBool(hash, value);
            }
        }

        public void SetBoolParam(string param, bool value)
        {
            if (!EnsureInited())
            {
                return;
            }
            Animator.SetBool(param, value);
            if (g.CameraMgr != null && _attachedPlayer != null && _attachedPlayer.IsLocal)
            {
                g.CameraMgr.FirstPersonCam.FPSAnimator.SetBool(param, value);
            }
        }

        public void SetFloatParam(string anim, float value)
        {
            if (!EnsureInited())
            {
                return;
            }
            Animator.SetFloat(anim, value);
            if (g.CameraMgr != null && _attachedPlayer != null && _attachedPlayer.IsLocal)
            {
                g.CameraMgr.FirstPersonCam.FPSAnimator.SetFloat(anim, value);
            }
        }

        /// <summary>
        /// This overload also rebinds the first-person animator if it has not initialized.
        /// </summary>
        public void SetFloatParam(AnimatorNameHash hash, float value)
        {
            if (!EnsureInited())
            {
                return;
            }
            Animator.SetFloat(hash, value);
            if (g.CameraMgr != null && _attachedPlayer != null && _attachedPlayer.IsLocal)
            {
                UnityEngine.Animator anim = g.CameraMgr.FirstPersonCam.FPSAnimator;
                if (!anim.isInitialized) anim.Rebind();
                anim.SetFloat(hash, value);
            }
        }

        /// <summary>
        /// The body animator gets the damped value, while the first-person animator is set straight
        /// to the target value.
        /// </summary>
        public void SetFloatParam(AnimatorNameHash hash, float value, float damping, float deltaTime)
        {
            if (!EnsureInited())
            {
                return;
            }
            Animator.SetFloat(hash.ToInt(), value, damping, deltaTime);
            if (g.CameraMgr != null && _attachedPlayer != null && _attachedPlayer.IsLocal)
            {
                g.CameraMgr.FirstPersonCam.FPSAnimator.SetFloat(hash, value);
            }
        }

        public void SetTrigger(AnimatorNameHash animatorNameHash)
        {
            if (!EnsureInited())
            {
                return;
            }
            Animator.SetTrigger(animatorNameHash);
            if (g.CameraMgr != null && _attachedPlayer != null && _attachedPlayer.IsLocal)
            {
                g.CameraMgr.FirstPersonCam.FPSAnimator.SetTrigger(animatorNameHash);
            }
        }

        public void SetIntParam(AnimatorNameHash animatorNameHash, int value)
        {
            if (!EnsureInited())
            {
                return;
            }
            Animator.SetInteger(animatorNameHash, value);
            if (g.CameraMgr != null && _attachedPlayer != null && _attachedPlayer.IsLocal)
            {
                g.CameraMgr.FirstPersonCam.FPSAnimator.SetInteger(animatorNameHash, value);
            }
        }

        public void SetIntParam(string anim, int param)
        {
            if (!EnsureInited())
            {
                return;
            }
            Animator.SetInteger(anim, param);
            if (g.CameraMgr != null && _attachedPlayer != null && _attachedPlayer.IsLocal)
            {
                g.CameraMgr.FirstPersonCam.FPSAnimator.SetInteger(anim, param);
            }
        }

        public void SetTrigger(string anim)
        {
            if (!EnsureInited())
            {
                return;
            }
            Animator.SetTrigger(anim);
            if (g.CameraMgr != null && _attachedPlayer != null && _attachedPlayer.IsLocal)
            {
                g.CameraMgr.FirstPersonCam.FPSAnimator.SetTrigger(anim);
            }
        }

        /// <summary>
        /// True when a jump, fall, flight, mount or RevertHipsMovement owns the HipsMovement layer
        /// weight, so LateUpdate leaves it alone.
        /// </summary>
        bool _revertHipsMoverWeight;
        /// <summary>
        /// Radius and start height of the landing sphere cast, both derived from the
        /// CharacterController in Awake.
        /// </summary>
        float _landingSphereCastRadius;
        float _landingSphereOriginOffsetY;

        #endregion

        /// <summary>
        /// Parameters are driven on the master or for the local player. On a client, a remote
        /// player's MeleeIndex is re-randomized to 0 or 1 every frame. Unless
        /// _revertHipsMoverWeight holds it, the HipsMovement layer weight is 1 when Speed is below
        /// 0.1 and 0 otherwise.
        /// </summary>
        void LateUpdate()
        {
            if (Animator == null || _attachedPlayer == null) return;

            if (g.IsMaster || _attachedPlayer.IsLocal)
            {
                UpdateAnimationLocalOrMaster();
            }
            if (g.IsClient && !_attachedPlayer.IsLocal)
            {
                SetIntParam(AnimatorNameHash.MeleeIndex, UnityEngine.Random.Range(0, kMeleeAttackVariations));
            }

            if (!_revertHipsMoverWeight)
            {
                float speed = Animator.GetFloat(AnimatorNameHash.Speed);
                if (speed < 0.1f)
                {
                    Animator.SetLayerWeight(_hipsMoverLayerId, 1f);
                }
                else
                {
                    Animator.SetLayerWeight(_hipsMoverLayerId, 0f);
                }
            }
        }

        /// <summary>
        /// Sets the HipsMovement weight directly. With p true, LateUpdate does not overwrite the
        /// weight; with p false, control goes back to LateUpdate.
        /// </summary>
        internal void RevertHipsMovement(bool p, float weight)
        {
            Animator.SetLayerWeight(_hipsMoverLayerId, weight);
            _revertHipsMoverWeight = p;
        }

        /// <summary>
        /// Exclusive upper bound for random MeleeIndex values, giving 0 or 1.
        /// </summary>
        public const int kMeleeAttackVariations = 2;
    }
}
