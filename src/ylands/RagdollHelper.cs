/*
 * Swaps a player's animated model for a physics ragdoll and later blends it back.
 * SetupLocalPlayerRagdoll spawns the ragdoll prefab, copies the player's pose onto it, hides the
 * player's own visuals and hands control to the rigidbodies. Once CheckEndOfMovement is set,
 * Update waits three seconds, and StopFalling sends WuRiseFromRagdoll, whose Apply calls
 * RiseFromRagdoll to enter BlendToAnim. LateUpdate then aligns the root with the ragdolled hips
 * for a short phase and blends the stored pose into the get-up animation; when that ends, Update
 * waits half a second and ClearRagdollFromPlayer restores the player and destroys this object. On
 * the master, Update also moves the player each frame to follow the ragdoll or the rise target.
 */
using System.Collections.Generic;
using Base.Assets;
using UnityEngine;

namespace ylands
{
    public class RagdollHelper : MonoBehaviour
    {
        public int Score;

        public bool CanHarm;

        public GameObject ScoreTextTemplate;

        /// <summary>
        /// Length in seconds of the second rise phase, over which _ragdollBlendAmount falls from 1
        /// to 0.
        /// </summary>
        public float RagdollToMecanimBlendTime = 0.5f;

        public Player Player { get; private set; }

        private RagdollState _state;

        /// <summary>
        /// Length in seconds of the first rise phase, in which LateUpdate aligns the root with the
        /// ragdolled hips before blending.
        /// </summary>
        private float _mecanimToGetUpTransitionTime = 0.2f;

        private float _ragdollingEndTime = -100;

        /// <summary>
        /// Transforms blended back in LateUpdate: every child with a Rigidbody, plus children whose
        /// name is a key of _mappedBones.
        /// </summary>
        private List<BodyPart> _bodyParts = new List<BodyPart>();

        private Vector3 _ragdolledHipPosition;

        private Vector3 _ragdolledHeadPosition;

        private Vector3 _ragdolledFeetPosition;

        private Animator _anim;

        /// <summary>
        /// Keys are names of child transforms; a child with such a name is reparented under the
        /// mapped bone during setup.
        /// </summary>
        private IDictionary<string, Transform> _mappedBones = new Dictionary<string, Transform>();

        public Transform TransformToTrack;

        /// <summary>
        /// Bones whose world position and rotation MirrorBodyPartsPosition copies; Hips is in the
        /// list too, so its position is set twice and its rotation once.
        /// </summary>
        public static readonly HumanBodyBones[] MirroredBodyParts = new HumanBodyBones[]
        {
            HumanBodyBones.Hips,
            HumanBodyBones.Chest,
            HumanBodyBones.RightUpperArm,
            HumanBodyBones.LeftUpperArm,
            HumanBodyBones.RightLowerArm,
            HumanBodyBones.LeftLowerArm,
            HumanBodyBones.LeftLowerLeg,
            HumanBodyBones.RightLowerLeg,
            HumanBodyBones.LeftUpperLeg,
            HumanBodyBones.RightUpperLeg,
        };

        /// <summary>
        /// Moves Animated to Ragdolled in EnterRagdoll, Ragdolled to BlendToAnim in
        /// RiseFromRagdoll, and BlendToAnim to Animated in Update just before the object is
        /// destroyed.
        /// </summary>
        private enum RagdollState
        {
            /// <summary>
            /// Ragdoll is inactive and the Mecanim Animator is in control.
            /// </summary>
            Animated,

            /// <summary>
            /// Ragdoll is in control.
            /// </summary>
            Ragdolled,

            /// <summary>
            /// Blending to Mecanim.
            /// </summary>
            BlendToAnim,
        }

        /// <summary>
        /// Stores position and rotation information about a limb or other body part.
        /// </summary>
        private class BodyPart
        {
            /// <summary>
            /// The Stored values are a snapshot taken in RiseFromRagdoll; LateUpdate blends from
            /// them, using world values for the hips and local rotation for the rest.
            /// </summary>
            public Transform Transform;
            public Vector3 StoredPosition;
            public Quaternion StoredRotation;
            public Vector3 StoredLocalPosition;
            public Quaternion StoredLocalRotation;
        }

        private float _ragdollBlendAmount = 0.0f; // amount to use for lerping ragdoll back to mecanim animated

        private Rigidbody[] _childRigidBodies;

        Vector3 _targetRisePosition;

        Quaternion _targetRiseRotation;

        /// <summary>
        /// Null until the first frame of the second rise phase, when the root's position and
        /// rotation at that moment become the start of the lerp toward the target.
        /// </summary>
        Vector3? _initialRisePosition;

        Quaternion? _initialRiseRotation;

        Transform _leftFoot;

        Transform _rightFoot;

        /// <summary>
        /// Started for three seconds once CheckEndOfMovement is true; on expiry Update calls
        /// StopFalling.
        /// </summary>
        PassiveTimer _timeTillStandUp = new PassiveTimer();

        /// <summary>
        /// The stand-up countdown runs only while this is true; StopFalling clears it through its
        /// ref parameter, so the rise is sent once.
        /// </summary>
        public bool CheckEndOfMovement = false;

        GameObject _trackedGO;

        PassiveTimer timeout = new PassiveTimer();

        /// <summary>
        /// Each link is cleared on the player before Leave is called, so Leave runs with the player
        /// already detached.
        /// </summary>
        private static void ExitSitOrLie(Player player)
        {
            if (SitAndLieExts.IsSittingOrLying(player))
            {
                var temporaryState = player.TemporaryState;
                if (temporaryState != null)
                {
                    player.TemporaryState = null;
                    temporaryState.Leave(player);
                }

                var anchor = player.Anchor;
                if (anchor != null)
                {
                    player.Anchor = null;
                    anchor.Leave(player);
                }
            }
        }

        /// <summary>
        /// Returns early with a log if the player is already ragdolled, and without one if the
        /// player has INVINCIBLE and force is false. Order matters below: InitializeRagdollGo
        /// builds the rigidbody array and makes every body kinematic, EnterRagdoll frees them, and
        /// only then is the initial velocity added.
        /// </summary>
        public static void SetupLocalPlayerRagdoll(
            Player player,
            Vector3 initialVelocity,
            int initialVelocityRigidBodyIndex,
            bool force = false)
        {
            if (player.IsRagdolled)
            {
                Debug.LogErrorFormat("{0} already ragdolled", player);
                return;
            }

            if (player.HasPassiveSkill(PlayerAttribute.INVINCIBLE) && !force)
            {
                return;
            }

            ExitSitOrLie(player);

            CPlayerScript playerScript = player.Script;

            if (playerScript != null)
            {
                playerScript.SetTransparency(1f);
            }

            var prefabMenuSelection = AssetManager.Instance.Load<GameObject>(
                "Prefabs/Ragdoll/Anim_Unisex_ragdoll");

            // Spawned at the player's position and rotation, so together with the pose copy the
            // ragdoll starts where the player stands.
            var ragdoll = Instantiate(prefabMenuSelection, player.Transform.position, player.Transform.rotation);
            var RagdollComponent = ragdoll.GetComponent<RagdollHelper>();

            RagdollComponent.InitializeRagdollGo(player);

            player.RagdollController = RagdollComponent;

            playerScript.Visuals.EnableVisualSlot(VisualSlot._BEGIN, false, false);
            playerScript.Visuals.EnableRenderers(false, false);

            player.IsRagdolled = true;
            player.Motion.Type = MotionType.RAGDOLL;
            player.Callbacks.OnRagdollStateChanged.Invoke(player);

            if (player.IsLocal)
            {
                CSingleton<CCameraManager>.Instance.SetRagdollMode(true, RagdollComponent._anim.GetBoneTransform(HumanBodyBones.Head));

                g.Placer.Disable(false, false);
            } 

            RagdollComponent.EnterRagdoll();
            RagdollComponent.AddForceToChildRigidBody(
                initialVelocity,
                ForceMode.VelocityChange,
                initialVelocityRigidBodyIndex);
        }

        /// <summary>
        /// The index points into _childRigidBodies, whose order is that of GetComponentsInChildren;
        /// an index out of range throws.
        /// </summary>
        public void AddForceToChildRigidBody(Vector3 force, ForceMode mode, int childRigidBodyIndex)
        {
            _childRigidBodies[childRigidBodyIndex].AddForce(force, mode);
        }

        /// <summary>
        /// Prepares a freshly spawned ragdoll: detaches it, copies scale and pose from the player,
        /// registers its CActorModelVisuals as a mirror of the player's visuals, records the bones
        /// it needs and links each rigidbody back to the player. All bodies stay kinematic until
        /// EnterRagdoll.
        /// </summary>
        private void InitializeRagdollGo(Player player)
        {
            // Force un-parenting if required.
            transform.SetParent(null);

            this.Player = player;

            // scaling goes as parent preference
            transform.localScale = player.Transform.localScale;

            _anim = this.gameObject.GetComponent<Animator>();
            MirrorBodyPartsPosition(_anim, player.Script.Animations.Animator);

            var mirror = this.gameObject.GetComponent<CActorModelVisuals>();
            if (mirror != null)
            {
                player.Script.Visuals.AddMirror(mirror);

                var backItem = player.GetEquippedItem(EquipmentSlot.BACK);
                if (backItem != null && (int)backItem.Prototype.ID == 2541)
                {
                    var mc = this.gameObject.GetComponentInChildren<MeshCollider>();
                    if (mc)
                    {
                        mc.enabled = true;
                    }
                }
            }

            this.CanHarm = true;

            SetKinematic(true);

            _anim = GetComponent<Animator>();

            // Mapped body parts (Mecanim friendly global bones)
            _mappedBones.Add("Body",  _anim.GetBoneTransform(HumanBodyBones.Spine));
            // Keys are matched against child names below; each maps to a left-side bone except
            // Body (Spine) and Head.
            _mappedBones.Add("Feet",  _anim.GetBoneTransform(HumanBodyBones.LeftLowerLeg));
            _mappedBones.Add("Hands", _anim.GetBoneTransform(HumanBodyBones.LeftUpperArm));
            _mappedBones.Add("Head",  _anim.GetBoneTransform(HumanBodyBones.Head));
            _mappedBones.Add("Legs",  _anim.GetBoneTransform(HumanBodyBones.LeftUpperLeg));

            _leftFoot = _anim.GetBoneTransform(HumanBodyBones.LeftFoot);
            _rightFoot = _anim.GetBoneTransform(HumanBodyBones.RightFoot);

            // Build an array of all bodyparts.
            var allTransforms = GetComponentsInChildren<Transform>();

            // GetComponentsInChildren includes this object's own transform, which is why
            // LateUpdate skips transform when blending. A child without a Rigidbody is kept only
            // when its name is a mapped key, and is then reparented to that bone.
            foreach (var t in allTransforms)
            {
                var b = new BodyPart();
                if (t.GetComponent<Rigidbody>() != null)
                {
                    b.Transform = t;
                    _bodyParts.Add(b);
                }
                else
                {
                    b.Transform = t;
                    Transform limb;
                    if (_mappedBones.TryGetValue(t.name, out limb))
                    {
                        b.Transform.SetParent(limb);
                        _bodyParts.Add(b);
                    }
                }
            }

            _childRigidBodies = GetComponentsInChildren<Rigidbody>();

            foreach (var body in _childRigidBodies) {
                var ragdollPart = body.gameObject.AddMissingComponent<RagdollBodyPart>();
                ragdollPart.SetPlayer(player);
            }
        }

        /// <summary>
        /// Estimates where the player should stand up: the midpoint of the upper legs, facing along
        /// the flat direction from head to that midpoint. Example: head at (−1, 0.2, 0) and leg
        /// midpoint at (0, 0.2, 0) give direction (1, 0, 0), a yaw of 90. When the hips' forward
        /// axis points down, the direction is reversed and the hips position is used instead.
        /// </summary>
        public void GetApproximateRootTransform(out Vector3 position, out float yFacing)
        {
            Vector3 approximateSpineCenter = 0.5f * (
                _anim.GetBoneTransform(HumanBodyBones.LeftUpperLeg).position +
                _anim.GetBoneTransform(HumanBodyBones.RightUpperLeg).position);

            position = approximateSpineCenter;
            Vector3 avgHeadPosition = _anim.GetBoneTransform(HumanBodyBones.Head).position;

            Vector3 FaceDir = approximateSpineCenter - avgHeadPosition;
            FaceDir.y = 0;
            FaceDir.Normalize();

            var hips = _anim.GetBoneTransform(HumanBodyBones.Hips);
            if (hips.forward.y < 0)
            {
                FaceDir = -FaceDir;
                position = hips.position;
            }

            yFacing = Quaternion.FromToRotation(Vector3.forward, FaceDir).eulerAngles.y;
            RaycastHit hit = default(RaycastHit);

            const float startRaycastAbove = 0.5f;
            const float raycastDistance = 10f;
            const float raycastBelowOffset = 0.05f;

            // Look down to terrain/building
            Vector3 raySource = position + startRaycastAbove * Vector3.up;
            int layerMask = g.Constant.LayerTerrainOrBuildingMask;
           
            // A ray from 0.5 above the point, reaching 10 down and ignoring this ragdoll's own
            // colliders, moves the position to 0.05 above the first terrain or building hit; with
            // no hit the position is kept.
            if (RaycastUtility.RaycastFirstNotChildOf(raySource, Vector3.down, raycastDistance, layerMask, true, transform, ref hit))
            {
                position = hit.point + raycastBelowOffset*Vector3.up;
            }

            Quaternion facingRotation = Quaternion.Euler(0f, yFacing, 0f);

            DebugUtil.DrawAxes(position, facingRotation, 10f);
        }

        /// <summary>
        /// Logs and returns if the player is not ragdolled. Otherwise it restores the player's
        /// visuals and optionally moves the player to the target. It then gives the camera back,
        /// resets the ragdoll flags, sets motion to free fall with zero velocity, and destroys this
        /// object.
        /// </summary>
        public void ClearRagdollFromPlayer(
            Vector3 targetPosition,
            Vector3 targetEuler,
            bool relocate = true)
        {
            if (!Player.IsRagdolled)
            {
                Debug.LogErrorFormat("{0} not ragdolled", Player);
                return;
            }

            Player.Script.Visuals.RemoveMirror(GetComponent<CActorModelVisuals>());
            Player.Script.Visuals.EnableVisualSlot(VisualSlot._BEGIN, true, false);
            Player.Script.Visuals.EnableRenderers(true, false);

            if (relocate)
            {
                Player.RelocateAndOrientate(targetPosition, targetEuler, true);
            }

            if (Player.IsLocal)
            {
                CSingleton<CCameraManager>.Instance.SetRagdollMode(false, Player.Transform);
            }

            Player.RagdollController = null;
            Player.IsRagdolled = false;
            Player.Motion.Type = MotionType.FREE_FALL;
            Player.Motion.Velocity = Vector3.zero;

            if (TransformToTrack) GameObject.Destroy(TransformToTrack.gameObject);

            // The destroy comes at the frame's end: an Update still due this frame would move the player back here.
            enabled = false;
            GameObject.Destroy(this.gameObject);
        }

        public bool Ragdolled
        {
            // True in both Ragdolled and BlendToAnim, so it stays true until the rise has fully
            // finished.
            get { return _state != RagdollState.Animated; }
        }

        void EnterRagdoll()
        {
            if (_state != RagdollState.Animated)
            {
                Debug.LogError("must be in animated state to enter ragdoll");
                return;
            }

            SetKinematic(false);
            _anim.enabled = false;
            _state = RagdollState.Ragdolled;
        }

        public void StopFalling(ref bool _checkEndOfMovement)
        {
            _checkEndOfMovement = false;

            // Only a living player rises; for a dead one the flag is still cleared, so the ragdoll
            // stays in Ragdolled.
            if (Player.IsAlive) {
                WuRiseFromRagdoll.Fire(Player, false);
            }
        }

        /// <summary>
        /// Ignored unless Ragdolled. Freezes the bodies, turns the Animator back on and snapshots
        /// the ragdoll pose, then picks a get-up trigger and enters BlendToAnim, where LateUpdate
        /// and Update finish the rise.
        /// </summary>
        public void RiseFromRagdoll(Vector3 targetRootPosition, float targetRootYFacing)
        {
            if (_state != RagdollState.Ragdolled)
            {
                return;
            }

            _targetRisePosition = targetRootPosition;
            _targetRiseRotation = Quaternion.Euler(0f, targetRootYFacing, 0f);

            SetKinematic(true);

            _trackedGO = new GameObject();

            // Only the local player's camera moves to the new object, placed where the camera's
            // ragdoll target currently is.
            if (Player.IsLocal)
            {
                _trackedGO.transform.position = CSingleton<CCameraManager>.Instance.RagdollTransform.position;
                _trackedGO.transform.rotation = CSingleton<CCameraManager>.Instance.RagdollTransform.rotation;
                CSingleton<CCameraManager>.Instance.SetRagdollMode(true, _trackedGO.transform);
            }

            _anim.enabled = true;
            _ragdollingEndTime = Time.time;
            Player.Motion.Type = MotionType.ANIMATION_LOCKED;

            // Store the state of the models rigid-bodies.
            foreach (BodyPart b in _bodyParts)
            {
                b.StoredRotation = b.Transform.rotation;
                b.StoredPosition = b.Transform.position;
                b.StoredLocalPosition = b.Transform.localPosition;
                b.StoredLocalRotation = b.Transform.localRotation;
            }

            _ragdolledFeetPosition = 0.5f * (
                _anim.GetBoneTransform(HumanBodyBones.LeftToes).position +
                _anim.GetBoneTransform(HumanBodyBones.RightToes).position);
            _ragdolledHeadPosition = _anim.GetBoneTransform(HumanBodyBones.Head).position;
            _ragdolledHipPosition = _anim.GetBoneTransform(HumanBodyBones.Hips).position;

             if (Player.IsAlive)
             {
                // Hips whose forward axis points up mean the body lies on its back. A dead player
                // gets no trigger but still goes through the blend.
                if (_anim.GetBoneTransform(HumanBodyBones.Hips).forward.y > 0)
                {
                    _anim.SetTrigger("GetUpFromBack");
                }
                else
                {
                    _anim.SetTrigger("GetUpFromBelly");
                } 
             }

             _state = RagdollState.BlendToAnim;
        }

        private void SetKinematic(bool newValue)
        {
            Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();
            foreach (Rigidbody r in rigidbodies)
            {
                r.isKinematic = newValue;
            }
        }

        /// <summary>
        /// Runs after the Animator has written this frame's pose, so the changes below override the
        /// animation.
        /// </summary>
        private void LateUpdate()
        {
            if (_state == RagdollState.BlendToAnim)
            {
                // First phase, 0.2 s by default: the root moves so the animated hips sit over the
                // ragdolled hips, with its height snapped to ground found by a ray cast down from
                // height 0.
                if (Time.time <= _ragdollingEndTime + _mecanimToGetUpTransitionTime)
                {
                    Vector3 animatedToRagdolled = _ragdolledHipPosition - _anim.GetBoneTransform(HumanBodyBones.Hips).position;
                    Vector3 newRootPosition = transform.position + animatedToRagdolled;
                    Vector3 oldRootPosition = transform.position;

                    newRootPosition.y = 0;
                    RaycastHit hit = default(RaycastHit);
                    if (RaycastUtility.RaycastFirstNotChildOf(newRootPosition, Vector3.down, 100f, g.Constant.LayerTerrainOrBuildingMask, true, transform, ref hit))
                    {
                        newRootPosition.y = hit.point.y;
                    }

                    // A y of exactly 0 counts as no ground found; unless the root was already at
                    // 0, it then moves by the full offset, height included.
                    if (newRootPosition.y == 0 && oldRootPosition.y != 0)
                    {
                        newRootPosition = transform.position + animatedToRagdolled;
                        transform.position = newRootPosition;
                    }
                    else
                    {
                        transform.position = newRootPosition;
                    }

                    // Rotate model to face direction of ragdoll.
                    Vector3 ragdolledDirection = _ragdolledHeadPosition - _ragdolledFeetPosition;
                    ragdolledDirection.y = 0f;
                    Vector3 meanFeetPosition = 0.5f * (_anim.GetBoneTransform(HumanBodyBones.LeftFoot).position + _anim.GetBoneTransform(HumanBodyBones.RightFoot).position);
                    Vector3 animatedDirection = _anim.GetBoneTransform(HumanBodyBones.Head).position - meanFeetPosition;
                    animatedDirection.y = 0;

                    transform.rotation *= Quaternion.FromToRotation(animatedDirection.normalized, ragdolledDirection.normalized);
                }
                else
                {
                    // Second phase: the root goes from where it was on this phase's first frame to
                    // the target, by 1 minus the blend amount.
                    _trackedGO.transform.parent = _anim.GetBoneTransform(HumanBodyBones.Head);
                    if (!_initialRisePosition.HasValue)
                    {
                        _initialRisePosition = transform.position;
                        _initialRiseRotation = transform.rotation;
                    }

                    float lerpAmount = 1f - _ragdollBlendAmount;
                    
                    // _targetPosition is the position at the moment player decides to reenter Mecanim mode 
                    transform.position = Vector3.Lerp(_initialRisePosition.Value, _targetRisePosition, lerpAmount);
                    transform.rotation = Quaternion.Slerp(_initialRiseRotation.Value, _targetRiseRotation, lerpAmount);

                }

                // lerp blendAmount to 0
                _ragdollBlendAmount = 1f - (Time.time - _ragdollingEndTime - _mecanimToGetUpTransitionTime) / RagdollToMecanimBlendTime;
                _ragdollBlendAmount = Mathf.Clamp01(_ragdollBlendAmount);

                Transform hips = _anim.GetBoneTransform(HumanBodyBones.Hips);

                // Update rigidbodies position, in world-space.
                foreach (BodyPart b in _bodyParts)
                {
                    // Hips blend in world position and rotation; other parts only in local
                    // rotation, so their local positions stay as the Animator set them.
                    if (b.Transform != transform)
                    {
                        if (b.Transform == hips)
                        {
                            b.Transform.position = Vector3.Lerp(b.Transform.position, b.StoredPosition, _ragdollBlendAmount);
                            b.Transform.rotation = Quaternion.Slerp(b.Transform.rotation, b.StoredRotation, _ragdollBlendAmount);
                        }
                        else
                        {
                            b.Transform.localRotation = Quaternion.Slerp(b.Transform.localRotation, b.StoredLocalRotation, _ragdollBlendAmount);
                        }
                    }
                }
            }
        }

        private void Update()
        {
            Vector3 targetPosition = Player.Position;
            Quaternion targetOrientation = Player.Orientation;

            if (_state == RagdollState.BlendToAnim)
            {
                // Once the blend reaches 0, a 0.5 s timer runs; on expiry the state becomes
                // Animated and the ragdoll is cleared at the rise target. The return skips the
                // relocation below, as this object is being destroyed.
                if (_ragdollBlendAmount == 0f)
                {
                    if (!timeout.IsRunning())
                    {
                        timeout.Start(0.5f);
                    }

                    if (timeout.HasExpired())
                    {
                        _state = RagdollState.Animated;
                        ClearRagdollFromPlayer(_targetRisePosition, _targetRiseRotation.eulerAngles, relocate: true);
                        
                        return;
                    }
                }

                targetPosition = _targetRisePosition;
                targetOrientation = _targetRiseRotation;
            }
            else if (_state == RagdollState.Ragdolled)
            {                
                if (!_timeTillStandUp.IsRunning())
                {
                    if (CheckEndOfMovement)
                    {
                        _timeTillStandUp.Start(3f);
                    }
                }

                targetOrientation = Quaternion.identity;
                targetPosition = (_rightFoot.position + _leftFoot.position) / 2;

                if (_timeTillStandUp.HasExpired() && CheckEndOfMovement)
                {
                    StopFalling(ref CheckEndOfMovement);   
                }
            }

            //
            // Send the update, but only from master.
            //
            if (g.IsMaster)
            {
                Player.RelocateAndOrientate(targetPosition, targetOrientation.eulerAngles, true);
            }
        }
            
        /// <summary>
        /// Copies the hips' world position, then the world position and rotation of each listed
        /// bone present in both animators; bones missing from either are skipped.
        /// </summary>
        public static void MirrorBodyPartsPosition(Animator destinationAnimator, Animator sourceAnimator)
        {
            //copy hip world-space position
            destinationAnimator.GetBoneTransform(HumanBodyBones.Hips).position = sourceAnimator.GetBoneTransform(HumanBodyBones.Hips).position;

            foreach (var bone in MirroredBodyParts)
            {
                if (destinationAnimator.GetBoneTransform(bone) != null && sourceAnimator.GetBoneTransform(bone) != null)
                {
                    destinationAnimator.GetBoneTransform(bone).position = sourceAnimator.GetBoneTransform(bone).position;
                    destinationAnimator.GetBoneTransform(bone).rotation = sourceAnimator.GetBoneTransform(bone).rotation;
                }
            }
        }
    }
}
