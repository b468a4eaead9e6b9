/*
 * Base behaviour for the game's cameras. It ties a Unity Camera on the same object to activation,
 * field of view, the audio listener and post effects, and offers default or empty virtual hooks
 * that camera types override. Activate runs Init only when needed, enables the camera and fog and
 * subscribes to the FOV config variable; Deactivate turns these off and unsubscribes, so the two
 * are expected to alternate. Shared helpers build shooting rays from the camera manager and game
 * mode, drive recoil and crosshair coroutines, detect tight spaces with short raycasts, and fade
 * out entities blocking the view until they are cleared.
 */
using System.Collections;
using UnityEngine;
using ylands.gui;
using UnitySampleAssets.ImageEffects;

namespace ylands
{
    public abstract class CCamera : MonoBehaviour
    {
        public CCameraManager Manager;

        protected Camera m_Camera;

        protected bool m_IsActive;

        private bool m_ActorRotCopiesCamera;
        public Transform m_Transform;
        protected bool m_AngleIsLimited;
        protected Vector2 m_AngleLimit;
        /// <summary>
        /// Per-axis lock flags: in CCameraFPS.Rotate a component equal to 1 zeroes that axis of the
        /// rotation input, so by default only roll (z) is locked.
        /// </summary>
        protected Vector3 m_RotationLock = new Vector3(0, 0, 1);

        // for far plane adjustments when looking down or up
        public TypedConfigVariable<float> m_FarPlaneBaseDist;
        /// <summary>
        /// Far-plane transition state: the targetFarPlaneDist setter records the current far clip
        /// as the start and resets progress, and AdjustFarPlane also stores the duration, which
        /// starts at -1.
        /// </summary>
        private float m_FarPlaneDistTarget;
        private float m_FarPlaneChangeProgress;
        private float m_FarPlaneChangeDur = -1f;
        private float m_FarPlaneChangeStartDist;

        protected bool m_RotationInputActive;
        protected int m_LastUserInitedRotationFrame;

        /// <summary>
        /// Set by Init so Awake and Activate build the cached components only once, unless Activate
        /// is called with forceInit.
        /// </summary>
        private bool m_Initialized;

        protected DepthOfField m_DoF;
        public float m_DoFHigh = 10;
        protected float m_DoDTargetAperture;
        public float m_DoFDefault;
        protected bool m_KeepDisabled;

        // nested in a wall fix
        private const float NARROW_SPACE_TIME = 0.5f;
        /// <summary>
        /// Timer that subclasses can pass by ref to CheckForNarrowPasage, which restarts it while
        /// the space around the head is tight.
        /// </summary>
        protected PassiveTimer m_NarrowPassageTimer;

        // pivot change
        protected Vector3 m_PivotChangeModeInitPos;
        protected bool m_PivotChangeModeActive;
        protected float m_PivotChangeModeSpeed = 100;
        protected float m_PivotChangeModeProgress;

        protected IEnumerator m_RecoilCoro;
        protected bool m_RecoilEffect;
        /// <summary>
        /// Entities faded by HideEntity; a set, so an entity already faded is not faded again until
        /// ClearHiddenObjects empties it.
        /// </summary>
        private System.Collections.Generic.HashSet<CEntityScript> m_HiddenObjects = new System.Collections.Generic.HashSet<CEntityScript>();

        /// <summary>
        /// Set by LookAtSky and reset on Activate; subclasses check it to skip their normal
        /// per-frame positioning and rotation.
        /// </summary>
        protected bool _lookAtSky;

        // camera graphic info
        public Camera GetCamera()
        {
            return m_Camera;
        }

        public virtual bool ShowReticle { get { return false; } }

        public virtual void OnRagdollModeChanged()
        {
        }

        public virtual bool IsFreeRotation()
        {
            return false;
        }

        public virtual CCameraManager.ECameraType GetCameraType()
        {
            return CCameraManager.ECameraType.None;
        }

        public virtual void RefreshReticle()
        {
        }

        public virtual void LookAtSky()
        {
            _lookAtSky = true;
        }

        /// <summary>
        /// Initializes on first use or when forced, then turns on the component, the audio listener
        /// and the camera, and enables fog. The FOV listener is added with immediate execution and
        /// Deactivate removes it again. The underwater colour correction is then synced with the
        /// manager's submerged state.
        /// </summary>
        public virtual void Activate(bool forceInit = false)
        {
            if (!m_Initialized || forceInit)
            {
                Init();
            }

            enabled = true;
            EnableListener(true);
            m_Camera.enabled = true;
            RenderSettings.fog = true;
            OnFovChanged();
            m_IsActive = true;

            // fov could have been changed meanwhile by other cameras, reset it
            CvarGfxFov.AddAndExecuteChangeListener(OnFovChanged);

            _lookAtSky = false;
            ToggleUnderwaterEffects(CSingleton<CCameraManager>.Instance.IsSubmerged);
        }

        /// <summary>
        /// Copies the global FOV config value onto this camera; used by Init, by Activate and as
        /// the change listener.
        /// </summary>
        private void OnFovChanged()
        {
            FieldOfView = CvarGfxFov.Value;
        }

        /// <summary>
        /// Starts disabled so the camera only runs after Activate, while Init caches the Camera and
        /// Transform before any Activate call.
        /// </summary>
        protected void Awake()
        {
            enabled = false;
            if (!m_Initialized)
            {
                Init();
            }
        }

        /// <summary>
        /// Removes the listener in case the object is destroyed while still active, so the config
        /// variable keeps no handler on a destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            CvarGfxFov.ChangeListener -= OnFovChanged;
        }

        /// <summary>
        /// Sets the flag first, caches the Camera on this object and its Transform, applies the FOV
        /// and sets up the colour correction effect.
        /// </summary>
        private void Init()
        {
            m_Initialized = true;
            m_Camera = GetComponent<Camera>();
            m_Transform = transform;
            OnGFXDetailsChange();
            InitPostEffects();
        }

        public void UpdateActiveItemRendering()
        {
            UpdateActiveItemRendering(VisualSlot._BEGIN);
        }

        /// <summary>
        /// Refreshes slot _BEGIN through the virtual slot overload.
        /// </summary>
        public void UpdateActiveItemRendering(Item item)
        {
            UpdateActiveItemRendering(VisualSlot._BEGIN);
        }

        protected virtual void OnDisable()
        {
        }

        public virtual void UpdateCameraPositionAfterPlayerInstantRotation(Vector3 newPlayerRotation)
        {

        }

        /// <summary>
        /// Ensures a ColorCorrectionEffect exists on this object and passes it mYlandCenters from
        /// g.GameState.Settings.
        /// </summary>
        private void InitPostEffects()
        {
            ColorCorrectionEffect colCorrEff = gameObject.AddMissingComponent<ColorCorrectionEffect>();
            colCorrEff.InitYlandCenters(g.GameState.Settings.mYlandCenters);
        }

        /// <summary>
        /// Counterpart of Activate: disables the component, camera and listener and drops the FOV
        /// subscription; fog and post effects are left as they are.
        /// </summary>
        public virtual void Deactivate()
        {
            enabled = false;
            m_Camera.enabled = false;
            EnableListener(false);
            m_IsActive = false;

            CvarGfxFov.ChangeListener -= OnFovChanged;
        }

        public virtual void ToggleRotation()
        {
        }

        public virtual void EnableFreeRotation(bool freeRotation)
        {
        }

        protected virtual void EnableListener(bool enable)
        {
        }

        private void OnGFXDetailsChange()
        {
            OnFovChanged();
        }

        protected void LateUpdate()
        {
            if (!m_IsActive || g.IsCleaningUp)
            {
                return;
            }
        }

        public void LookAt(Vector3 position)
        {
        }

        protected float FieldOfView
        {
            get
            {
                return m_Camera.fieldOfView;
            }

            set
            {
                m_Camera.fieldOfView = value;
            }
        }

        public virtual void Rotate(Vector3 angleDelta, bool isUserInput = true, bool ignoreCameraInvert = false)
        {
        }

        /// <summary>
        /// User input is refused while the in-game menu or the character panel is open; rotation
        /// requested by code always passes.
        /// </summary>
        protected bool CanRotate(bool isUserInput)
        {
            if (isUserInput)
            {
                if (CSingleton<YGUIIngameMenu>.Instance.IsActive ||
                    ylands.gui.g.CharPanel.IsActive)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Starts a far-plane change toward the base distance times factor over duration; for
        /// example, base 800 and factor 0.5 give a target of 400. Progress is reset here even when
        /// the target is unchanged, which the property setter alone would skip.
        /// </summary>
        public void AdjustFarPlane(float factor, float duration)
        {
            m_FarPlaneChangeProgress = 0;
            targetFarPlaneDist = m_FarPlaneBaseDist * factor;
            m_FarPlaneChangeDur = duration;
        }


        public virtual void Align(Vector2 inputValues)
        {
        }

        public float targetFarPlaneDist
        {
            get
            {
                return m_FarPlaneDistTarget;
            }

            // Only a new value restarts the transition, capturing the camera's current far clip as
            // the starting point; setting the same target again leaves a running change alone.
            set
            {
                if (m_FarPlaneDistTarget != value)
                {
                    m_FarPlaneDistTarget = value;
                    m_FarPlaneChangeStartDist = m_Camera.farClipPlane;
                    m_FarPlaneChangeProgress = 0f;
                }
            }
        }

        /// <summary>
        /// enable means submerged: the ColorCorrectionCurves effect, if present, is switched off
        /// underwater and back on above water.
        /// </summary>
        public void ToggleUnderwaterEffects(bool enable)
        {
            ColorCorrectionCurves colorCorrection = GetComponent<ColorCorrectionCurves>();
            if (colorCorrection != null)
            {
                colorCorrection.enabled = !enable;
            }
        }

        /// <summary>
        /// Transfers only yaw, through the virtual getter and setter, so subclasses with their own
        /// pivot take part.
        /// </summary>
        public void CopyCameraFacing(CCamera sourceCam)
        {
            SetCameraFacingAngle(sourceCam.GetCameraFacingAngle());
        }

        public virtual float GetCameraFacingAngle()
        {
            return m_Transform.eulerAngles.y;
        }

        /// <summary>
        /// Replaces yaw while keeping the current pitch and roll.
        /// </summary>
        public virtual void SetCameraFacingAngle(float angle)
        {
            Vector3 curRot = m_Transform.eulerAngles;
            m_Transform.eulerAngles = new Vector3(curRot.x, angle, curRot.z);
        }

        public virtual Vector3 camPivotEulerRot
        {
            get
            {
                return Vector3.zero;
            }
        }

        public virtual void ResetPos()
        {
        }

        public virtual void MorphFromLoading(float dur)
        {
        }

        /// <summary>
        /// Without a forced cursor the ray runs from the main camera along its forward direction;
        /// with a forced cursor it goes through the on-screen reticle position of the active
        /// camera.
        /// </summary>
        public virtual Ray GetShootingRay()
        {
            Ray shootingRay = g.CameraMgr.GetLastValidCenterCameraRay();
            if (!CGameModeManager.Instance.IsCursorForced())
            {
                shootingRay = new Ray(g.Camera.transform.position, g.Camera.transform.forward);
            }
            else
            {
                shootingRay = g.CameraMgr.activeCamera.cameraComp.ViewportPointToRay(CGameModeManager.Instance.GetScreenReticlePosition());
            }

            return shootingRay;
        }

        /// <summary>
        /// Builds the same ray as GetShootingRay and casts it against the default raycast layers
        /// with no length limit. A hit returns the hit point and draws a red debug line for 5
        /// seconds; a miss returns the point range units along the ray.
        /// </summary>
        public virtual Vector3 GetShootingRayHitPosition(float range)
        {
            Ray shootingRay = g.CameraMgr.GetLastValidCenterCameraRay();
            if (!CGameModeManager.Instance.IsCursorForced())
            {
                shootingRay = new Ray(g.Camera.transform.position, g.Camera.transform.forward);
            }
            else
            {
                shootingRay = g.CameraMgr.activeCamera.cameraComp.ViewportPointToRay(CGameModeManager.Instance.GetScreenReticlePosition());
            }

            RaycastHit hit;
            if (Physics.Raycast(shootingRay, out hit))
            {
                Debug.DrawLine(shootingRay.origin, hit.point, Color.red, 5);

                return hit.point;
            }
            else
            {
                return shootingRay.GetPoint(range);
            }
        }

        /// <summary>
        /// Steps from the ray origin along its normalized direction by maxDistBeforeHangingInTheAir
        /// minus the horizontal distance from the player to that origin. For example, a limit of 6
        /// and a flat distance of 2 put the point 4 units along the ray, while a flat distance
        /// above the limit puts it behind the origin.
        /// </summary>
        public virtual Vector3 GetHangingInTheAirBuildingPosition(Ray ray, Vector3 playerPosition, float maxDistBeforeHangingInTheAir)
        {
            return ray.origin + ray.direction * (maxDistBeforeHangingInTheAir - playerPosition.FlatDistance(ray.origin));
        }

        public Transform GetTransform()
        {
            return m_Transform;
        }

        public bool rotationInputActive
        {
            get
            {
                return m_RotationInputActive;
            }
        }

        public bool actorRotCopiesCamera
        {
            get
            {
                return m_ActorRotCopiesCamera;
            }
            set
            {
                m_ActorRotCopiesCamera = value;
            }
        }

        public Camera cameraComp
        {
            get
            {
                return m_Camera;
            }
        }

        public bool KeepDisabled
        {
            get
            {
                return m_KeepDisabled;
            }
            set
            {
                m_KeepDisabled = value;
            }
        }

        public virtual Vector3 ListenerPos
        {
            get
            {
                return m_Camera.transform.position;
            }
        }

        public virtual Vector3 getTrackedObjectPosition()
        {
            return Vector3.one;
        }

        /// <summary>
        /// Raises m_RecoilEffect while running and calls ApplyRecoilEffect once per frame until the
        /// smoothed lerp value for duration reaches 1, then clears the flag.
        /// </summary>
        IEnumerator RecoilCor(float duration, float recoilModifier)
        {
            m_RecoilEffect = true;
            float lerpStart = Time.time;
            float t = 0;
            while ((t < 1))
            {
                t = CTools.GetSmoothLerpValue(duration, Time.time - lerpStart);
                ApplyRecoilEffect(recoilModifier);
                yield return null;
            }
            m_RecoilEffect = false;

        }

        /// <summary>
        /// A zero modifier starts nothing; otherwise a recoil run with a 0.001 s duration is
        /// started and its handle is kept in m_RecoilCoro.
        /// </summary>
        public virtual void StartRecoilCoroutine(float recoilModifier)
        {
            if (recoilModifier == 0)
            {
                return;
            }

            m_RecoilCoro = RecoilCor(0.001f, recoilModifier);
            StartCoroutine(m_RecoilCoro);
        }

        public void StartCrosshairShrinkCoroutine(float duration)
        {
            StartCoroutine(CrosshairShrink(duration));
        }

        /// <summary>
        /// Runs two phases of duration each. First the crosshair line distance drops by 1 per frame
        /// but not below five less than its start, then it rises by 1 per frame but not above the
        /// start. Starting from 20 it goes 19, 18 down to 15 and back up to 20, given enough frames
        /// per phase.
        /// </summary>
        IEnumerator CrosshairShrink(float duration)
        {
            float lerpStart = Time.time;
            float t = 0;
            float origDist = ylands.gui.g.YCanvasGUI.m_CrosshairController.Distance;
            while ((t < 1))
            {
                t = CTools.GetSmoothLerpValue(duration, Time.time - lerpStart);
                ylands.gui.g.YCanvasGUI.UpdateCrosshairLinesDistance(Mathf.Max(origDist - 5, ylands.gui.g.YCanvasGUI.m_CrosshairController.Distance - 1));
                yield return null;
            }

            lerpStart = Time.time;
            t = 0;
            while ((t < 1))
            {
                t = CTools.GetSmoothLerpValue(duration, Time.time - lerpStart);
                ylands.gui.g.YCanvasGUI.UpdateCrosshairLinesDistance(Mathf.Min(origDist, ylands.gui.g.YCanvasGUI.m_CrosshairController.Distance + 1));
                yield return null;
            }

        }

        /// <summary>
        /// Sends 0.2 times the modifier as the y component of the delta, ignoring camera inversion
        /// so recoil always goes one way. CCameraFPS turns input y into a negative pitch change, so
        /// a modifier of 5 lifts the view by 1 degree.
        /// </summary>
        public virtual void ApplyRecoilEffect(float recoilModifier)
        {
            Rotate(new Vector3(0, .2f * recoilModifier, 0), true, true);
        }

        /// <summary>
        /// Casts 3 units from the head upward and to both sides against terrain and buildings. A
        /// hit above, or hits on both the left and the right, restart the given timer with
        /// NARROW_SPACE_TIME, so it is restarted on every call while the space stays tight.
        /// </summary>
        protected void CheckForNarrowPasage(Vector3 actorHeadPostion, ref PassiveTimer narrowPassageTimer)
        {
            RaycastHit hit;

            // up
            if (Physics.Raycast(actorHeadPostion, g.Player.Transform.up, out hit, 3, g.Constant.LayerTerrainOrBuildingMask))
            {
                narrowPassageTimer.Stop();
                narrowPassageTimer.Start(NARROW_SPACE_TIME);
            }

            // left and right
            if (Physics.Raycast(actorHeadPostion, -g.Player.Transform.right, out hit, 3, g.Constant.LayerTerrainOrBuildingMask)
                && Physics.Raycast(actorHeadPostion, g.Player.Transform.right, out hit, 3, g.Constant.LayerTerrainOrBuildingMask))
            {
                narrowPassageTimer.Stop();
                narrowPassageTimer.Start(NARROW_SPACE_TIME);
            }
        }

        /// <summary>
        /// Fades the entity behind the hit collider unless it is a Player; Add returns false for an
        /// entity already in the set, which keeps its fade from being restarted.
        /// </summary>
        protected void HideEntity(RaycastHit hit)
        {
            var entityScript = hit.collider.GetComponent<CEntityScript>();
            if (entityScript != null)
            {
                var player = entityScript.Entity as Player;
                if (player != null)
                {
                    return;
                }
                
                if (m_HiddenObjects.Add(entityScript))
                {
                    EntityFade.Fade(entityScript, 0.25f);
                }
            }
        }

        /// <summary>
        /// Cancels fades only for entries whose script and entity still exist, skipping destroyed
        /// ones, then forgets all entries.
        /// </summary>
        protected void ClearHiddenObjects()
        {
            foreach(var entityScript in m_HiddenObjects)
            {
                if (entityScript != null && entityScript.Entity != null)
                {
                    EntityFade.CancelFade(entityScript);
                }
            }

            m_HiddenObjects.Clear();
        }

        public virtual void UpdateActiveItemRendering(VisualSlot slot)
        {
        }

        public virtual void InitMotionModes()
        {
        }
    }
}
