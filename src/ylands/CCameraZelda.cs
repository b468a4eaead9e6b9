/*
 * Third-person orbit camera that follows the tracked transform from behind and to the right. Each
 * LateUpdate places the parent pivot along the camera's own axes, using forward and right factors
 * eased toward targets that depend on the field of view. Linecasts from the actor's head then pull
 * the pivot in front of terrain or buildings, objects between head and pivot are hidden, and the
 * player model fades when the camera gets close. The camera then turns to look at the pivot.
 * Rotate writes input into the pivot's euler angles. Update, LateUpdate and Rotate all do nothing
 * while morphing from loading, during recoil or while looking at the sky.
 */
using System.Collections;
using UnityEngine;
using static ylands.gui.g;

namespace ylands
{
	public class CCameraZelda : CCamera
	{
		public float m_SmoothTime = 0.5f;
		
		private Transform m_TrackedObjectTransform { get {return Manager.TrackedTransform;} }
		
		/// <summary>
		/// Parent of this camera, assigned in Activate. Rotation input goes into its angles, and
		/// FacePivot aims the camera at its position.
		/// </summary>
		private Transform m_PivotTransform;
		private GameObject m_ExtListenerGO;

		private bool m_FreeRotation = false;
		private bool m_MorphingFromLoading = false;

		/// <summary>
		/// Offset along the camera's forward axis, negative so the pivot sits behind the target. It
		/// is eased every frame, so this start value only shapes the first frames.
		/// </summary>
		private float m_ForwardFactor = -3.8f;
		private float m_RightFactor = 0.6f;
		private readonly Vector3 DEFAULT_CAMERA_OFFSET = new Vector3(0f, 1.5f, 0f);
		private readonly Vector3 MOUNTED_CAMERA_OFFSET = new Vector3(0f, 0.8f, 0f);
		/// <summary>
		/// Pitch limits in signed degrees used by ClampVertical, so the camera can tilt further one
		/// way than the other.
		/// </summary>
		private const float CAMERA_VROT_MAX = 73f;
		private const float CAMERA_VROT_MIN = -55f;

		private const float RIGHT_FACTOR = .6f;
		/// <summary>
		/// With a field of view of 40 the target forward factor is -4.57, and with 90 it is -1.55,
		/// so a wider view brings the pivot closer. At 65 the target is -3.06.
		/// </summary>
		private const float FORWARD_FACTOR_MAX_FOV = -4.57f;
		private const float FORWARD_FACTOR_MIN_FOV = -1.55f;

		/// <summary>
		/// In a narrow passage the target is -2.5 at a field of view of 40 and -1.5 at 90.
		/// </summary>
		private const float FORWARD_NARROW_SPACE_FACTOR_MAX_FOV = -1.5f;
		private const float FORWARD_NARROW_SPACE_FACTOR_MIN_FOV = -2.5f;
		private const float RIGHT_NARROW_SPACE_FACTOR = 0.35f;

		private Transform m_ActorHead;
		/// <summary>
		/// Smallest head-to-hit distance CollisionCheck found this frame. LateUpdate resets it to
		/// MaxValue so the next frame's first hit always counts.
		/// </summary>
		private float _collisionDistance = float.MaxValue;

		public override bool ShowReticle
		{
			get { return true; }
		}

		/// <summary>
		/// Copies pitch and yaw from the previously active camera and drops roll, so the view
		/// direction carries over. With no active camera the pivot starts at zero angles.
		/// </summary>
		public override void Activate(bool forceInit = false)
		{
			if (m_NarrowPassageTimer == null) {
				m_NarrowPassageTimer = new PassiveTimer();
			}
			m_PivotTransform = transform.parent;
			YCanvasGUI.ReticleShown = true;

			var startDir = Vector3.zero;
			if (g.CameraMgr.activeCamera != null)
			{
				startDir = new Vector3(g.CameraMgr.activeCamera.transform.eulerAngles.x, g.CameraMgr.activeCamera.transform.eulerAngles.y, 0f);
			}
			m_PivotTransform.eulerAngles = startDir;
			base.Activate(false);

			// Without forceInit the head is looked up later, on the first LateUpdate.
			if (forceInit) {
				InitHead();
			}
			ResetPos();
			OnRagdollModeChanged();
		}

        /// <summary>
        /// Only keeps the separate audio listener between camera and pivot.
        /// </summary>
        private void Update()
        {
            if (m_MorphingFromLoading)
            {
                return;
            }

            if (m_RecoilEffect)
            {
                return;
            }

            if (_lookAtSky)
            {
                return;
            }

           if (m_ExtListenerGO) UpdateListenerPos();
        }

		private void LateUpdate ()
        {
            //LateUpdate is important to call after FaceActor so we can get correct look for YTrajectory.
            if (m_MorphingFromLoading) {
                return;
            }

			if (m_RecoilEffect) {
				return;
			}

			if (_lookAtSky) {
				return;
			}

			// Until a head bone is found the camera is not positioned at all. If the tracked
			// transform has no Animator, every frame ends here.
			if (m_ActorHead == null) {
				InitHead();
				return;
			}

			//@NOTE we need to call it to update camera direction and FOV
            base.LateUpdate();

			// The pivot is placed first so the collision checks below pull in this frame's
			// position. FacePivot comes last so the camera aims at the final pivot.
			UpdateCameraPos();

			TrajectoryVisibilityCheck();
		    CheckVisibilityOfCrosshairTrajectory();

			// Three linecasts shifted 0.2 right, left and up stand in for a thin volume. The
			// closest hit among them decides the pivot.
			CollisionCheck(m_PivotTransform.right * 0.2f);
			CollisionCheck(-m_PivotTransform.right * 0.2f);
			CollisionCheck(m_PivotTransform.up * 0.2f);

			UpdateTransparency();
			FacePivot();

			_collisionDistance = float.MaxValue;
		}

		/// <summary>
		/// Subtracts from the current factor on every call before the 5% ease. The push-back
		/// therefore settles at a steady amount rather than growing: the factor converges to target
		/// minus 19 times the step, about 3.8 further back on a raft or basic boat and 9.5 on a
		/// ship.
		/// </summary>
		private void UpdateOffsetForShips()
		{
			if (g.Player.IsControllingVehicle) {
				Boat boat = g.Player.UsedVehicle as Boat;
				if (boat.Prototype.BoatType == BoatPrototype.Boat_Type.BASIC || boat.Prototype.BoatType == BoatPrototype.Boat_Type.RAFT) {
					m_ForwardFactor -= 0.2f;
				}
				else if (boat.Prototype.BoatType == BoatPrototype.Boat_Type.SHIP) {
					m_ForwardFactor -= 0.5f;
				}
			}
		}

		/// <summary>
		/// Mounting lowers the height offset and drops the right factor to 0.5, which is then eased
		/// back toward 0.6 or 0.35. Ragdoll mode zeroes both, leaving the pivot on the target along
		/// the camera's forward axis.
		/// </summary>
		private void UpdateCameraPos() {
			Vector3 offset = DEFAULT_CAMERA_OFFSET;
			CheckForNarrowPasage(m_ActorHead.position, ref m_NarrowPassageTimer);

			if (MountExts.IsMounted(g.Player)) {
				offset = MOUNTED_CAMERA_OFFSET;
				m_RightFactor = RIGHT_NARROW_SPACE_FACTOR + 0.15f;
			}

			// A narrow passage counts while the timer runs and has not expired.
			if (m_NarrowPassageTimer.IsRunning() && !m_NarrowPassageTimer.HasExpired()) {
				var targetForwardFactor = Mathf.Lerp(FORWARD_NARROW_SPACE_FACTOR_MIN_FOV, FORWARD_NARROW_SPACE_FACTOR_MAX_FOV,
					Mathf.InverseLerp(40f, 90f, FieldOfView));
				UpdateOffsetForShips();
				// Moves 5% of the remaining gap per frame, so how fast it settles depends on frame
				// rate.
				m_ForwardFactor = Mathf.Lerp(m_ForwardFactor, targetForwardFactor, 0.05f);
				m_RightFactor = Mathf.Lerp(m_RightFactor, RIGHT_NARROW_SPACE_FACTOR, 0.05f);
			}
			else {
				var targetForwardFactor = Mathf.Lerp(FORWARD_FACTOR_MAX_FOV, FORWARD_FACTOR_MIN_FOV,
					Mathf.InverseLerp(40f, 90f, FieldOfView));
				UpdateOffsetForShips();
				m_ForwardFactor = Mathf.Lerp(m_ForwardFactor, targetForwardFactor, 0.05f);
				m_RightFactor = Mathf.Lerp(m_RightFactor, RIGHT_FACTOR, 0.05f);
			}

			if (Manager.IsRagdollModeEnabled) {
				offset = Vector3.zero;
				m_RightFactor = 0f;
			}

			// Uses the camera's own forward and right vectors, so the pivot's placement follows
			// the camera's orientation.
			m_PivotTransform.position =
				m_TrackedObjectTransform.position +
				offset +
				(m_Camera.transform.forward * m_ForwardFactor) +
				(m_Camera.transform.right * m_RightFactor);
		}
        
		/// <summary>
		/// Turns the pivot to the player's new yaw and repositions it at once, so the camera does
		/// not trail the player by a frame.
		/// </summary>
		public override void UpdateCameraPositionAfterPlayerInstantRotation(Vector3 newPlayerRotation) {
			if (m_ActorHead == null) {
				InitHead();
			}

			m_PivotTransform.eulerAngles =
				new Vector3(m_PivotTransform.eulerAngles.x, newPlayerRotation.y, m_PivotTransform.eulerAngles.z);
			UpdateCameraPos();
		}

		/// <summary>
		/// Casts from the head to the pivot plus an offset against terrain and building layers. On
		/// a hit nearer than any found so far this frame, the pivot moves to 0.4 short of the hit,
		/// toward the head. A hit 3 m from the head puts the pivot 2.6 m from it.
		/// </summary>
		private void CollisionCheck(Vector3 offset) {
			Debug.DrawLine(m_ActorHead.position, m_PivotTransform.position + offset, Color.green, -1f);

			RaycastHit hit;
			if (Physics.Linecast(m_ActorHead.position, m_PivotTransform.position + offset, out hit, g.Constant.LayerTerrainOrBuildingMask))
			{
				if (hit.transform.IsChildOf(g.Player.Transform) || hit.transform == m_Transform ) {
					//prevent strange camera bumps when player's model collider 
					//is not perfect (when his feet are below ground level)
					return;
				}

				var backwardsRay = m_ActorHead.position - new Vector3(hit.point.x, hit.point.y, hit.point.z);
				float distanceToHead = Vector3.Distance(m_ActorHead.position, hit.point);
				bool wasCloserHit = distanceToHead < _collisionDistance;

				if (wasCloserHit) {
					Debug.DrawRay(hit.point, Vector3.right, Color.magenta);
					m_PivotTransform.position = new Vector3(hit.point.x, hit.point.y, hit.point.z) + backwardsRay.normalized * 0.4f;
					_collisionDistance = distanceToHead;
				}
			}
		}

		/// <summary>
		/// The threshold runs from 2.5 m at a field of view of 40 to 1.71 m at 90. Any closer and
		/// the player is drawn at 0.25 opacity, otherwise fully opaque. A ragdolled player is
		/// always fully opaque.
		/// </summary>
		private void UpdateTransparency() {
			if (g.Player.IsRagdolled) {
				ExtPlayerScript.SetTransparency(g.Player.Script, 1f);
                return;
			}

			float cameraDistance = Mathf.Lerp(2.5f, 1.71f, Mathf.InverseLerp(40f, 90f, FieldOfView));
			float distanceToTarget = Vector3.Distance(m_TrackedObjectTransform.position, transform.position);
			var transparency = distanceToTarget <= cameraDistance ? 0.25f : 1f;
		    ExtPlayerScript.SetTransparency(g.Player.Script, transparency);
		}

		/// <summary>
		/// Ignores ragdoll parts, the bed the player occupies, the seat the player is in and any
		/// catapult. With crosshair set, any hit whose entity script has an entity is ignored,
		/// whatever its modules.
		/// </summary>
		private bool ShouldIgnoreCollision(RaycastHit hit, bool crosshair = false) {
			CEntityScript entityScript = hit.collider.transform.GetComponent<CEntityScript>();

			if (g.Player.RagdollController != null && hit.collider.transform.IsChildOf(g.Player.RagdollModel.transform)) {
				return true;
			}

			if (entityScript != null && entityScript.Entity != null) {
				var bedModule = entityScript.Entity.GetModule<BedModule>();
				if ((bedModule != null && bedModule.ResidentPlayer == g.Player) || crosshair) {
					return true;
				}

				var sittableModule = entityScript.Entity.GetModule<SittableModule>();
				if ((sittableModule != null && sittableModule.IsPlayerSitting(g.Player)) || crosshair) {
					return true;
				}

				var catapult = entityScript.Entity.GetModule<Catapult>();
				if (catapult != null) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The hidden set is rebuilt each frame starting from ClearHiddenObjects, so this must run
		/// before CheckVisibilityOfCrosshairTrajectory adds to it. The sphere of radius 0.2 sweeps
		/// from head to pivot across every layer except terrain and buildings.
		/// </summary>
		private void TrajectoryVisibilityCheck()
        {
            ClearHiddenObjects();

            var dir = (m_PivotTransform.position - m_ActorHead.position).normalized;
		    var ray = new Vector3(m_ActorHead.position.x, m_ActorHead.position.y, m_ActorHead.position.z);
		    var castRadius = 0.2f;
		    var distance = Vector3.Distance(m_ActorHead.position, m_PivotTransform.position);
		    var layerMask = ~g.Constant.LayerTerrainOrBuildingMask;
		    var throughPlayer = true;
		    foreach (RaycastHit hit in RaycastUtility.Spherecast(ray, castRadius, dir, distance, layerMask, throughPlayer)) {
		        if (hit.transform.IsChildOf(g.Player.Transform) || hit.transform == null || hit.transform == m_Transform) {
		            continue;
		        }

		        if (ShouldIgnoreCollision(hit)) {
		            continue;
		        }

		        if (g.Player != null && hit.point != Vector3.zero) {
		            HideEntity(hit);
		        }
		    }
		}

        /// <summary>
        /// Casts along the last valid center ray, only as far as the head-to-pivot distance.
        /// Entities are ignored in crosshair mode, so only hits without an entity get hidden.
        /// </summary>
        private void CheckVisibilityOfCrosshairTrajectory()
        {
            Ray rayFromCenter = g.CameraMgr.GetLastValidCenterCameraRay();
            RaycastHit hit;
            if (Physics.Raycast(
                   rayFromCenter.origin,
                   rayFromCenter.direction,
                   out hit,
                   Vector3.Distance(m_ActorHead.position, m_PivotTransform.position),
                   ~g.Constant.LayerTerrainOrBuildingMask))
            {
                if (ShouldIgnoreCollision(hit, true))
                {
                    return;
                }

                if (!hit.transform.IsChildOf(g.Player.Transform) && hit.point != Vector3.zero)
                {
                    HideEntity(hit);
                }
            }
        }

        /// <summary>
        /// Leaves m_ActorHead unchanged when there is no tracked transform or no Animator.
        /// </summary>
        private void InitHead() {
			if (Manager.TrackedTransform != null) {
				var anim = Manager.TrackedTransform.GetComponent<Animator>();
				if (anim) {
					m_ActorHead = anim.GetBoneTransform(HumanBodyBones.Head);
				}
			}
		}

		/// <summary>
		/// In ragdoll mode the ragdoll transform stands in for the head and the pivot snaps onto
		/// it. On leaving, the head bone is looked up again only if some head reference was already
		/// set.
		/// </summary>
		public override void OnRagdollModeChanged()
        {
			if (Manager.IsRagdollModeEnabled) {
				var ragdoll = Manager.RagdollTransform;
				m_PivotTransform.position = ragdoll.position;
				m_ActorHead = Manager.RagdollTransform;
			} else if (m_ActorHead != null) {
				InitHead();
			}

        }

		// Visualizes the camera's focusing point in scene view only
		private void OnDrawGizmos() {
            if(m_PivotTransform) {
                Gizmos.color = new Color(1f, 1f, 0.0f, 0.75f);
                Gizmos.DrawSphere(m_PivotTransform.position, 0.25f);
            }
        }

		public override void SetCameraFacingAngle(float angle)
		{
			m_PivotTransform.eulerAngles = new Vector3(m_PivotTransform.eulerAngles.x, angle, m_PivotTransform.eulerAngles.z);
		}

		/// <summary>
		/// Projects the player onto the ray, then steps along it by the square root of max squared
		/// minus the player's distance from the ray squared, so the ideal point lies the maximum
		/// distance from the player. With a maximum of 5 and a distance of 3 that step is 4. Abs
		/// keeps the root real when the ray passes farther away than the limit. A terrain or
		/// building hit between camera and ideal point takes precedence.
		/// </summary>
		public override Vector3 GetHangingInTheAirBuildingPosition(Ray ray, Vector3 playerPosition, float maxDistBeforeHangingInTheAir)
		{
			Vector3 v = playerPosition - ray.origin;
			Vector3 closestPointOnRayToPlayer = ray.origin + (ray.direction * Vector3.Dot(v, ray.direction));
			float distFromPlayerToPoint = Vector3.Distance(playerPosition, closestPointOnRayToPlayer);

			float heightForMaxCameraDistance = Mathf.Sqrt(Mathf.Abs(maxDistBeforeHangingInTheAir * maxDistBeforeHangingInTheAir - (distFromPlayerToPoint * distFromPlayerToPoint)));

			Vector3 idealPoint = closestPointOnRayToPlayer + (ray.direction * heightForMaxCameraDistance);
			Vector3 dir = idealPoint - transform.position;

			RaycastHit hit;
			if (Physics.Raycast(new Ray(transform.position, dir), out hit, dir.magnitude, g.Constant.LayerTerrainMask | g.Constant.LayerBuildingsMask))
			{
				return hit.point;
			}

			return idealPoint;
		}

		/// <summary>
		/// The ray has no length limit and hits any layer; range is used only when nothing is hit.
		/// </summary>
		public override Vector3 GetShootingRayHitPosition(float range)
		{
			Ray rayFromCenter = g.CameraMgr.GetLastValidCenterCameraRay();

		    if (!CGameModeManager.Instance.IsCursorForced() && g.CameraMgr.IsCenterCameraRayValid() ) {
				//make sure arrows will never fly back
				float distanceBetweenCameraAndPlayer = Vector3.Distance(g.Player.Position, g.Camera.transform.position);
				// Starts the ray about as far ahead as the player is from the camera, so hits
				// between camera and player are skipped.
				rayFromCenter.origin += g.Camera.transform.forward * distanceBetweenCameraAndPlayer;
			}

			RaycastHit hit;
			if (Physics.Raycast(rayFromCenter, out hit)) {
				Debug.DrawLine(rayFromCenter.origin, hit.point, Color.cyan, 5f);
				return hit.point;
			}

			return rayFromCenter.GetPoint(range);
		}

		/// <summary>
		/// Repositions at once so the recoil shows in this frame.
		/// </summary>
		public override void ApplyRecoilEffect(float recoilModifier) {
			base.ApplyRecoilEffect(recoilModifier);
			UpdateCameraPos();
		}

		/// <summary>
		/// Input x turns yaw and input y turns pitch. Axes with a lock of 1 are zeroed, and pitch
		/// is flipped unless the invert setting is on. With ignoreCameraInvert it is always
		/// flipped.
		/// </summary>
		public override void Rotate(Vector3 angleDelta, bool isUserInput = true, bool ignoreCameraInvert = false)
		{
			if (!CanRotate(isUserInput)) {
				return;
			}

			if (m_MorphingFromLoading)
			{
				return;
			}

			if (_lookAtSky) {
				return;
			}

			base.Rotate(angleDelta, isUserInput, ignoreCameraInvert);

			if (isUserInput)
			{
				//apply value directly
				m_RotationInputActive = true;

				m_LastUserInitedRotationFrame = Time.frameCount;

				if (angleDelta != Vector3.zero)
				{
					var currentTargetRotation = m_Transform.rotation;
					m_Transform.rotation = currentTargetRotation;
				}
			}

			//NOTE: yes, swapping is intended
			angleDelta.x = (m_RotationLock.x == 1) ? 0 : angleDelta.x;
			angleDelta.y = (m_RotationLock.y == 1) ? 0 : angleDelta.y;
			angleDelta.z = (m_RotationLock.z == 1) ? 0 : angleDelta.z;

			if (!CGameSettings.ControlsCameraInvert3rd || ignoreCameraInvert) {
				angleDelta.y *= -1f; //invert
			}
            

			m_PivotTransform.eulerAngles += new Vector3(angleDelta.y, angleDelta.x, angleDelta.z);
            m_PivotTransform.eulerAngles = (ClampVertical(m_PivotTransform.eulerAngles));
			FacePivot();
		}


		public virtual void FacePivot()
		{
			if (m_Transform == null || m_PivotTransform == null || m_RecoilEffect) {
				return;
			}

			m_Transform.LookAt(m_PivotTransform.position);
		}

		/// <summary>
		/// Converts the 0-360 pitch to signed degrees, clamps it and converts back: 300 becomes
		/// -60, is clamped to -55 and is returned as 305.
		/// </summary>
		protected Vector3 ClampVertical(Vector3 rot)
		{
			float signedRot = CTools.AngleToSigned180(rot.x);
			signedRot = Mathf.Clamp(signedRot, CAMERA_VROT_MIN, CAMERA_VROT_MAX);
			float angle360Rot = CTools.SignedAngle180To360(signedRot);

			return new Vector3(angle360Rot, rot.y, rot.z);
		}

		public override CCameraManager.ECameraType GetCameraType()
		{
			return CCameraManager.ECameraType.Zelda;
		}

		protected override void OnDisable() {
			base.OnDisable();
			ClearHiddenObjects();
		}

		public override void RefreshReticle() {
			YCanvasGUI.ReticleShown = g.CameraMgr.ShootingMode;
		}

		/// <summary>
		/// Creates the listener object once and only toggles it on later calls.
		/// </summary>
		protected override void EnableListener(bool enable) {
			if (!m_ExtListenerGO) {
				m_ExtListenerGO = new GameObject("ExtListener");
				m_ExtListenerGO.AddComponent<AudioListener>();
			}
			m_ExtListenerGO.GetComponent<AudioListener>().enabled = enable;
		}

		/// <summary>
		/// Puts the listener halfway from pivot to camera: with the camera 4 m from the pivot it
		/// sits 2 m from each, facing the camera's way.
		/// </summary>
		private void UpdateListenerPos() {
			var distanceFromCenter = m_Transform.position - m_PivotTransform.position;
			m_ExtListenerGO.transform.position = m_PivotTransform.position + (distanceFromCenter / 2f);
			m_ExtListenerGO.transform.rotation = transform.rotation;
		}


		public override void MorphFromLoading(float dur) 
		{
			StartCoroutine(MorphCor(dur));
		}

	    /// <summary>
	    /// Lifts the camera 1 m and sets its pitch to -90, then eases back to the stored pose. The
	    /// flag blocks Update, LateUpdate and Rotate meanwhile. The exact assignment after the loop
	    /// removes any leftover from the last step.
	    /// </summary>
	    private IEnumerator MorphCor(float duration) {
			m_MorphingFromLoading = true;
			var initRot = m_Transform.rotation;
			var initPos = m_Transform.position;

			//let's start this position to avoid weirdness when lerping
			m_Transform.position += Vector3.up * 1f;
			m_Transform.eulerAngles = new Vector3(-90f, m_Transform.rotation.eulerAngles.y, 0f);

			var alteredRot = m_Transform.rotation;
			var alteredPos = m_Transform.position;

			m_Camera.enabled = true;

			var lerpStart = Time.time;
			float t = 0f;
			while (t < 1f) 
			{
			    t = CTools.GetSmoothLerpValue(duration, Time.time - lerpStart);

				m_Transform.rotation = Quaternion.Slerp(alteredRot, initRot, t);
				m_Transform.position = Vector3.Lerp(alteredPos, initPos, t);

				yield return null;
			}

			m_Transform.position = initPos;
			m_Transform.rotation = initRot;

			m_MorphingFromLoading = false;
		}

		/// <summary>
		/// The free-rotation flag is read here only through IsFreeRotation. EnableFreeRotation also
		/// hides the reticle while free rotation is on.
		/// </summary>
		public override void ToggleRotation() {
			m_FreeRotation = !m_FreeRotation;
		}

		public override void EnableFreeRotation(bool freeRotation) {
			YCanvasGUI.ReticleShown = !freeRotation;
			m_FreeRotation = freeRotation;
		}

		public override bool IsFreeRotation() {
			return m_FreeRotation;
		}

		/// <summary>
		/// Puts the camera at the origin and the pivot 500 up, pitched -90.
		/// </summary>
		public override void LookAtSky()
        {
			base.LookAtSky();

			// Close area and prevent culling
			transform.position = Vector3.zero;
			transform.rotation = Quaternion.identity;
			
			// Look at the sky
            m_PivotTransform.position = new Vector3(0, 500.0f, 0);
            m_PivotTransform.eulerAngles = new Vector3(-90.0f, 0, 0);
		}

	    /// <summary>
	    /// For the _BEGIN slot, the first particle system under its object, inactive ones included,
	    /// is switched on or off to match whether this camera is active.
	    /// </summary>
	    public override void UpdateActiveItemRendering(VisualSlot slot)
	    {
	        base.UpdateActiveItemRendering(slot);

	        //Testing torch ghost on/ghost off (proof of concept)
	        if (slot == VisualSlot._BEGIN)
	        {
	            GameObject obj = g.Player.Script.Visuals.GetVisualSlotObject(VisualSlot._BEGIN);

				if (obj)
	            {
	                var partSys = obj.GetComponentInChildren<ParticleSystem>(true);
	                if (partSys)
	                {
	                    partSys.gameObject.SetActive(m_IsActive);
	                }
	            }
	        }
	    }
	}
}
