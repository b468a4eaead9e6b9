/*
 * First-person camera that places itself on the tracked actor transform in each LateUpdate and
 * turns input deltas into pitch and yaw clamped around the player. It switches between FPS body
 * visuals, a ragdoll pose and vehicle control in response to manager and player callbacks, and on
 * each player change it moves its motion-type subscription to the new player. Held items are
 * re-rendered with per-camera material copies plus a depth replacement material. Instant player
 * rotations are queued by UpdateCameraPositionAfterPlayerInstantRotation and applied in the next
 * LateUpdate, after the camera has been repositioned.
 */
using UnityEngine;

namespace ylands
{
    public class CCameraFPS : CCamera
    {
        public Animator FPSAnimator;

        /// <summary>
        /// Pitch limits in degrees, where positive pitch looks down in Unity: at most 60 down, and
        /// up to between 75 and 52 upward depending on FOV, or 40 when sitting or driving.
        /// </summary>
        private const float CAMERA_VROT_MAX = 60f;

        private const float CAMERA_VROT_MIN_MINFOV = -75f;
        private const float CAMERA_VROT_MIN_MAXFOV = -52f;

        private const float CAMERA_VROT_MIN_SITTING = -40f;
        private const float CAMERA_VROT_MIN_LYING = -20f;

        /// <summary>
        /// Working Euler angles that Rotate accumulates into and then writes to the transform; roll
        /// is set to 0 wherever the angles are rebuilt.
        /// </summary>
        private Vector3 m_TransformEulerAngles;

        private CActorModelVisuals m_Visuals;

        /// <summary>
        /// Head bone found by SetHeadFromTrackedTransform and used as the collision ray origin
        /// outside ragdoll mode.
        /// </summary>
        private Transform _currentTrackedTransformHead = null;

        private FPSBody _fpsBody;

        public override bool ShowReticle
        {
            get
            {
                return true;
            }
        }
        public Material ReplaceDepthMaterial;
        /// <summary>
        /// Hides the base Awake and calls it explicitly, then caches the visuals and the FPS body
        /// and listens for player changes, so motion callbacks follow the current player.
        /// </summary>
        private void Awake()
        {
            base.Awake();
            m_Visuals = FPSAnimator.gameObject.GetComponent<CActorModelVisuals>();
            _fpsBody = GetComponentInChildren<FPSBody>();

            LocalCallbacks.OnPlayerChange += OnPlayerChanged;
        }

        /// <summary>
        /// Moves the motion-type subscription from the old player to the new one and copies the new
        /// player's look onto the FPS body.
        /// </summary>
        private void OnPlayerChanged(Player oldPlayer, Player newPlayer)
        {
            if (oldPlayer != null)
            {
                oldPlayer.Callbacks.OnMotionTypeChange -= OnMotionTypeChanged;
            }

            if (newPlayer != null)
            {
                newPlayer.Callbacks.OnMotionTypeChange += OnMotionTypeChanged;
            }

            if (newPlayer != null)
            {
                newPlayer.CopyVisualToFPSBody(true);
            }
        }

        public void FixRotation(bool value)
        {
            _fpsBody.FixedRotation = value;
        }

        public override void RefreshReticle()
        {
            ylands.gui.g.YCanvasGUI.ReticleShown = true;
        }

        public override CCameraManager.ECameraType GetCameraType()
        {
            return CCameraManager.ECameraType.FPS;
        }

        /// <summary>
        /// The reticle is shown unless the game mode forces a cursor. The base call passes false,
        /// so the base only initializes if it never has. Pitch and yaw come from the camera that
        /// was active before, with roll dropped, or are zero when there was none. Both rendering
        /// passes for slot _BEGIN then run: the item pass, then the hands pass with forceHands.
        /// </summary>
        public override void Activate(bool forceInit = false)
        {
            ylands.gui.g.YCanvasGUI.ReticleShown = !CGameModeManager.Instance.IsCursorForced();

            base.Activate(false);
            
            OnRagdollModeChanged();

            Vector3 newTransformEulerAngles = Vector3.zero;
            if (g.CameraMgr.activeCamera != null)
            {
                newTransformEulerAngles = new Vector3(g.CameraMgr.activeCamera.transform.eulerAngles.x, g.CameraMgr.activeCamera.transform.eulerAngles.y, 0);    
            }
            m_TransformEulerAngles = newTransformEulerAngles;
            m_Transform.eulerAngles = m_TransformEulerAngles;

            _lookAtSky = false;

            // Gives the character a taller capsule in first person; Deactivate sets it back to
            // 1.45.
            g.Player.CharacterController.height = 1.5f;

            UpdateActiveItemRendering(VisualSlot._BEGIN);
            SetActiveItemRendering(VisualSlot._BEGIN, false, true);
        }

        /// <summary>
        /// Passes the current motion type as both old and new, so only the entering-vehicle branch
        /// can fire, and only when the player is already driving.
        /// </summary>
        public override void InitMotionModes()
        {
            OnMotionTypeChanged(g.Player.Motion.Type, g.Player.Motion.Type);
        } 

        /// <summary>
        /// Acts only while this camera is active. Starting to control a vehicle takes the avatar
        /// out of FPS mode, hides its head and hides the FPS body; leaving a vehicle restores all
        /// three.
        /// </summary>
        private void OnMotionTypeChanged(MotionType oldState, MotionType newState)
        {
            if (newState == MotionType.CONTROLLING_VEHICLE && m_IsActive)
            {
                g.Player.Script.Visuals.SetFpsMode(false, false);
                g.Player.Script.Visuals.HideHead(true);
                _fpsBody.gameObject.SetActive(false);
            }
            else if (oldState == MotionType.CONTROLLING_VEHICLE && m_IsActive)
            {
                g.Player.Script.Visuals.SetFpsMode(true, false);
                g.Player.Script.Visuals.HideHead(false);
                _fpsBody.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Restores the full body and, in ragdoll mode, the ragdoll's non-FPS visuals. The player
        /// may already be gone, so it is checked before showing the head and restoring the 1.45
        /// controller height.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();

            m_Visuals.InitFPSBody(true);

            if (Manager.IsRagdollModeEnabled)
            {
                ToggleFpsVisualsOnRagdollObject(false);
            }

            if (g.Player != null)
            {
                g.Player.Script.Visuals.HideHead(false);
                g.Player.CharacterController.height = 1.45f;
            }
        }

        /// <summary>
        /// Tries the short head path first and then the full spine chain, so either rig layout
        /// resolves; if m_Transform was never cached, it is cached now along with the current pitch
        /// and yaw.
        /// </summary>
        private void SetHeadFromTrackedTransform()
        {
            _currentTrackedTransformHead = Manager.TrackedTransform.FindChild("Hips/Head")
                                           ?? Manager.TrackedTransform.FindChild("Hips/Spine/Spine1/Neck/Head");

            if (!m_Transform)
            {
                m_Transform = transform;
                m_TransformEulerAngles = new Vector3(m_Transform.eulerAngles.x, m_Transform.eulerAngles.y, 0);
            }
        }

        private void ToggleFpsVisualsOnRagdollObject(bool enabled)
        {
            CActorModelVisuals visuals = Manager.RagdollTransform.GetComponentInParent<CActorModelVisuals>();
            if (visuals)
            {
                visuals.SetRagdollMode(enabled);
            }
        }

        /// <summary>
        /// In ragdoll mode the FPS renderers are hidden and the camera snaps to the ragdoll's pose.
        /// Otherwise the FPS body is rebuilt, with an argument saying whether this camera is
        /// inactive, the head bone is refreshed and the transform's roll is cleared while its pitch
        /// and yaw are kept.
        /// </summary>
        public override void OnRagdollModeChanged()
        {
            if (Manager.IsRagdollModeEnabled)
            {
                m_Visuals.EnableRenderers(false, false);
                Transform ragdollTransform = Manager.RagdollTransform;
                transform.position = ragdollTransform.position;
                transform.rotation = ragdollTransform.rotation;
                
                ToggleFpsVisualsOnRagdollObject(true);
            }
            else
            {
                m_Visuals.InitFPSBody(!m_IsActive);

                SetHeadFromTrackedTransform();
                if (m_Transform != null)
                {
                    m_TransformEulerAngles = new Vector3(m_Transform.eulerAngles.x, m_Transform.eulerAngles.y, 0);
                }
                transform.eulerAngles = m_TransformEulerAngles;
            }
        }

        private bool InstantRotationCommandIsWaiting = false;
        private Vector3 InstantRotationCommandEulerAngles = Vector3.zero;

        Material[] _noClipMaterials;
        Material[] _noClipMaterialsHands;
        Material[] _noClipMaterialsBody;
        
        /// <summary>
        /// Without forceHands only slot 0 is handled, and the previous copies are destroyed first
        /// except the last element, which holds the shared ReplaceDepthMaterial. The slot's mesh
        /// gets an array one longer than its shared materials: a copy of each with renderQueue
        /// 3000, the start of Unity's transparent queue, then ReplaceDepthMaterial; two materials
        /// give a three-element array. The hands pass keeps its own array, so it does not overwrite
        /// the item pass.
        /// </summary>
        public void SetActiveItemRendering(VisualSlot slot, bool enableBasedOnPlacingMode, bool forceHands = false)
        {
            if (!forceHands)
            {
                if (slot != 0)
                {
                    return;
                }
                else
                {
                    if (_noClipMaterials != null)
                    {
                        for (int i = 0; i < _noClipMaterials.Length - 1; i++)
                        {
                            Object.Destroy(_noClipMaterials[i]);
                        }
                    }
                }
            }



            GameObject visualSlotObject = m_Visuals.GetVisualSlotObject(slot);
            if (visualSlotObject)
            {
                MeshRenderer mr = visualSlotObject.GetComponent<MeshRenderer>();
                if (mr != null)
                {
                    int matLenght = mr.sharedMaterials.Length;
                    if (!forceHands)
                    {
                        _noClipMaterials = new Material[matLenght + 1];
                    }
                    else
                    {
                        _noClipMaterialsHands = new Material[matLenght + 1];
                    }

                    Material[]  mats = forceHands ? _noClipMaterialsHands : _noClipMaterials;
                    for (int i = 0; i < matLenght; i++)
                    {
                        mats[i] = new Material(mr.sharedMaterials[i]);
                        mats[i].renderQueue = 3000;
                    }

                    mats[matLenght] = ReplaceDepthMaterial;
                    mr.materials = mats;
                }

                // The object is visible only while this camera is active and the caller allows it;
                // a held building material hides it regardless.
                visualSlotObject.SetActive(m_IsActive && enableBasedOnPlacingMode);

                if (g.Player.ActiveItem != null && g.Player.ActiveItem.IsClass(KnownTags.BuildingMaterials))
                {
                    // hide all elements in hands, if the player had something there
                    visualSlotObject.SetActive(false);
                }
            }
        }

        public override void UpdateActiveItemRendering(VisualSlot slot)
        {
            SetActiveItemRendering(slot, true);
        }

        /// <summary>
        /// Hides the base LateUpdate and calls it; returns at once while looking at the sky, so the
        /// fixed sky pose is kept.
        /// </summary>
        protected void LateUpdate()
        {
            if (_lookAtSky)
            {
                return;
            }

            base.LateUpdate();
            
            if (g.IsGameReady)
            {
                if (!Manager.IsRagdollModeEnabled)
                {
                    // Outside ragdoll mode the working angles are resynced from the transform
                    // before the pending rotation below uses them.
                    m_TransformEulerAngles = m_Transform.eulerAngles;
                }
                // Places the eye on the tracked transform, GetHeightFactor units along its up and
                // 0.3 forward; a standing player gives 1.5 units up.
                m_Transform.position = Manager.TrackedTransform.position + Manager.TrackedTransform.up*GetHeightFactor() + Manager.TrackedTransform.forward*0.3f;
            }

            // A queued instant rotation runs after repositioning: the player turns to the target,
            // the camera takes the target yaw but keeps its pitch, and the manager's active camera
            // transform gets the same angles. The zero-delta Rotate then reapplies the clamps
            // against the newly oriented player.
            if (InstantRotationCommandIsWaiting)
            {
                InstantRotationCommandIsWaiting = false;
        
                // rotate player to target
                g.Player.Orientate(Quaternion.Euler(InstantRotationCommandEulerAngles), true);
                
                // rotate camera to previous
                m_TransformEulerAngles = new Vector3(m_TransformEulerAngles.x, InstantRotationCommandEulerAngles.y, m_TransformEulerAngles.z);
                m_Transform.eulerAngles = m_TransformEulerAngles;
                g.CameraMgr.activeCameraTr.eulerAngles = m_TransformEulerAngles;
                // MUST trigger nead second update
                Rotate(Vector3.zero, false, false);
            }
        }

        private float _heightFactor = 1.5f; 
        public float _mountedHeightFactor = 0.8f;
        /// <summary>
        /// Mounted players use _mountedHeightFactor; every other case, vehicle control included,
        /// returns _heightFactor.
        /// </summary>
        private float GetHeightFactor()
        {
            if (g.Player.IsMounted())
            {
                return _mountedHeightFactor;
            }

            if (g.Player.IsControllingVehicle)
            {
                return _heightFactor;
            }

            return _heightFactor;
        }

        /// <summary>
        /// Only records the target; LateUpdate applies it after the next position update.
        /// </summary>
        public override void UpdateCameraPositionAfterPlayerInstantRotation(Vector3 newPlayerRotation)
        {
            InstantRotationCommandIsWaiting = true;
            InstantRotationCommandEulerAngles = newPlayerRotation;
        }

        /// <summary>
        /// Adds sin(pitch) times 0.3, minus 0.15, to targetY. A pitch of 30 gives +0.15 - 0.15 and
        /// leaves targetY unchanged; a pitch of 0 lowers it by 0.15.
        /// </summary>
        private float ApplyIKVerticalEffectIfActive(float targetY)
        {
            float rad = CTools.AngleToSigned180(m_TransformEulerAngles.x) * Mathf.Deg2Rad; // rad = deg*Mathf.Deg2Rad
            float effect = Mathf.Sin(rad) * 0.3f;

            return targetY + effect - 0.15F;
        }

        /// <summary>
        /// Toggles the AudioListener on this camera's object.
        /// </summary>
        protected override void EnableListener(bool enable)
        {
            AudioListener listener = GetComponent<AudioListener>();
            listener.enabled = enable;
        }

        /// <summary>
        /// Locked axes are zeroed, and inversion flips vertical input unless it is ignored. Input x
        /// then becomes yaw and input y becomes negative pitch, so a positive y looks up. The pitch
        /// and yaw clamps run only outside ragdoll mode.
        /// </summary>
        public override void Rotate(Vector3 angleDelta, bool isUserInput = true, bool ignoreCameraInvert = false)
        {
            base.Rotate(angleDelta, isUserInput, ignoreCameraInvert);
            if (_lookAtSky)
            {
                return;
            }
            angleDelta.x = (m_RotationLock.x == 1) ? 0 : angleDelta.x;
            angleDelta.y = (m_RotationLock.y == 1) ? 0 : angleDelta.y;
            angleDelta.z = (m_RotationLock.z == 1) ? 0 : angleDelta.z;

            if (CGameSettings.ControlsCameraInvertFPS && !ignoreCameraInvert)
            {
                angleDelta.y = -angleDelta.y;

            }
            m_TransformEulerAngles += new Vector3(-angleDelta.y, angleDelta.x, angleDelta.z);

            if (!Manager.IsRagdollModeEnabled)
            {
                m_TransformEulerAngles = ClampVertical(m_TransformEulerAngles);
                m_TransformEulerAngles = ClampHorizontal(m_TransformEulerAngles);
            }
            
            m_Transform.eulerAngles = m_TransformEulerAngles;
        }

        /// <summary>
        /// Keeps the center ray's direction but starts it 0.5 units in front of this camera.
        /// </summary>
        public override Ray GetShootingRay()
        {
            var ray = g.CameraMgr.GetLastValidCenterCameraRay();
            ray.origin = m_Transform.position + ray.direction * 0.5f;
            return ray;
        }

        public override Vector3 camPivotEulerRot
        {
            get
            {
                return m_Transform.eulerAngles;
            }
        }

        /// <summary>
        /// Limits yaw to within 90 degrees of the player's yaw. For a player yaw of 10, a reported
        /// delta of 110 gives 100 and -110 gives -80. The method is static and reads the global
        /// player.
        /// </summary>
        public static Vector3 ClampHorizontal(Vector3 rot)
        {
            var playerRot = g.Player.Transform.eulerAngles.y;
            var newRot = rot.y;
            var delta = CTools.AngleBetween(playerRot, newRot);
            if (Mathf.Abs(delta) < 90)
            {
                return rot;
            }

            if (delta < 0)
            {
                rot.y = playerRot - 90;
            }
            else
            {
                rot.y = playerRot + 90;
            }

            return rot;
        }

        /// <summary>
        /// The upward limit eases from -75 at FOV 40 to -52 at FOV 90, for example -63.5 at FOV 65,
        /// and is -40 when sitting or driving; downward pitch is capped at 60. Pitch is clamped in
        /// signed form and converted back to the 0 to 360 range.
        /// </summary>
        public Vector3 ClampVertical(Vector3 rot)
        {
            float pitchAngleToPlayer = CTools.AngleToSigned180(rot.x);

            float minAngle = Mathf.Lerp(CAMERA_VROT_MIN_MINFOV, CAMERA_VROT_MIN_MAXFOV, Mathf.InverseLerp(40f, 90f, FieldOfView));
            if (g.Player.IsSitting() || g.Player.IsControllingVehicle)
            {
                minAngle = CAMERA_VROT_MIN_SITTING;
            }

            pitchAngleToPlayer = Mathf.Clamp(pitchAngleToPlayer, minAngle, CAMERA_VROT_MAX);

            pitchAngleToPlayer = CTools.SignedAngle180To360(pitchAngleToPlayer);

            rot = new Vector3(pitchAngleToPlayer, rot.y, rot.z);
            return rot;
        }

        /// <summary>
        /// Casts a horizontal ray from the head, or from the ragdoll transform, at the desired
        /// height toward the desired point, 0.2 longer than needed. A terrain or building hit
        /// returns the hit point pulled back 0.2 along the ray; otherwise the desired point is
        /// returned.
        /// </summary>
        private Vector3 ClampCameraPositionByCollisions(Vector3 desiredPosition)
        {
            Vector3 actorPos;
            if (Manager.IsRagdollModeEnabled)
            {
                actorPos = Manager.RagdollTransform.position;
            }
            else
            {
                actorPos = _currentTrackedTransformHead.position;
            }

            actorPos.y = desiredPosition.y;

            Vector3 LOSVector = desiredPosition - actorPos;
            Ray ray = new Ray(actorPos, LOSVector);
            Debug.DrawLine(ray.origin, ray.origin + LOSVector, Color.magenta);
            RaycastHit hit;
            if (
                Physics.Raycast(ray, out hit, LOSVector.magnitude + 0.2f, g.Constant.LayerTerrainOrBuildingMask)
                )
            {
                return hit.point - ray.direction * 0.2f;
            }

            return desiredPosition;
        }

        /// <summary>
        /// Parks the camera 550 units above the origin, pointing straight up; the _lookAtSky flag
        /// makes LateUpdate and Rotate leave it there until the next Activate.
        /// </summary>
        public override void LookAtSky()
        {
            base.LookAtSky();

            base.transform.position = new Vector3(0f, 550f, 0);
            base.transform.eulerAngles = new Vector3(-90,0,0);
        }
    }
}
