/*
 * The free camera edits a pivot transform (m_Transform) through user rotation, with pitch clamped,
 * and each LateUpdate copies that pivot onto the visible transform unless a scripted movement is
 * running. RunCamera builds a list of movement instructions from a command, which can refer to up
 * to ten views saved by StoreView. LateUpdate then plays the list with frame time, passing
 * leftover time on to the next instruction. StopMovement copies the scripted pose back into the
 * pivot, so free control resumes where the movement stopped. While the sky flag is set, LateUpdate
 * and Rotate do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	using static ylands.gui.g;
	using UnitySampleAssets.ImageEffects;

	/// <summary>
	/// Game camera decorator for free unrestricted movement
	/// </summary>
	public class CCameraFree : CCamera
	{
		//------------------------------------------------
		// Views related stuff (co-ordinates for instructions)
		//
		private Tuple<Vector3, Quaternion>[] m_StoredViews;

		//------------------------------------------------
		// Camera Movement
		//
		private Vector3 m_MovingPosition;
		private Quaternion m_MovingRotation;
		private bool m_Moving;
		private int m_MovementInstructionId;
		private float m_MovementInstructionTime;
		private List<MovementInstruction> m_MovementInstructions;

		//------------------------------------------------
		// Camera Vertical Rotation Constraints
		//
		private const float CAMERA_VROT_MAX = 85f;
		private const float CAMERA_VROT_MIN = -73f;

		//-------------------------------------------------
		//
		//-------------------------------------------------

		void Start()
		{
			// Ten slots indexed directly by StoreView, so an index outside 0..9 throws; the array
			// exists only after Start has run.
			m_StoredViews = new Tuple<Vector3, Quaternion>[10];
		}

		/// <summary>
		/// Called once on load
		/// </summary>
		void Awake()
		{
			// Unity calls only this derived Awake, so the base setup must be invoked explicitly.
			base.Awake();

			m_DoF = this.gameObject.GetComponent<DepthOfField>();
			if (m_DoF != null)
			{
				// The target aperture starts at the component's configured value; without a
				// DepthOfField component it is left unchanged.
				m_DoDTargetAperture = m_DoF.aperture;
			}
		}

		/***
         * Camera Override Methods
         *************************************************/

		/// <summary>
		/// Activates Camera, inits & sets position for first use
		/// </summary>
		public override void Activate(bool forceInit = false)
		{
			// The reticle is shown unless the game mode forces the cursor; RefreshReticle later
			// hides it regardless.
			YCanvasGUI.ReticleShown = !CGameModeManager.Instance.IsCursorForced();
			base.Activate(forceInit);
			_lookAtSky = false;
		}

		void OnDestroy()
		{
		}

		/// <summary>
		/// Returns current camera type
		/// </summary>
		/// <returns></returns>
		public override CCameraManager.ECameraType GetCameraType()
		{
			return CCameraManager.ECameraType.Free;
		}

		protected void LateUpdate()
		{
			if (_lookAtSky)
				return;

			base.LateUpdate();

			// Pivot edits made by Rotate become visible here; during a scripted movement the pivot
			// is ignored and the instructions drive the pose.
			if (!m_Moving)
			{
				transform.position = m_Transform.position;
				transform.rotation = m_Transform.rotation;
			}
			else
			{
				MoveByInstructions();
			}
		}

		public override void RefreshReticle()
		{
			YCanvasGUI.ReticleShown = false;
		}

		protected override void EnableListener( bool enable )
		{
			GetComponent<AudioListener>().enabled = enable;
		}

		/// <summary>
		/// Rotates camera around its x and y axes
		/// </summary>
		/// <param name="angleDelta"></param>
		public override void Rotate(Vector3 angleDelta, bool isUserInput = true, bool ignoreCameraInvert = false)
		{
			if (_lookAtSky)
				return;

			// An axis is locked only when its lock component is exactly 1, which zeroes that part
			// of the delta.
			angleDelta.x = (m_RotationLock.x == 1f) ? 0f : angleDelta.x;
			angleDelta.y = (m_RotationLock.y == 1f) ? 0f : angleDelta.y;
			angleDelta.z = (m_RotationLock.z == 1f) ? 0f : angleDelta.z;
			// Horizontal input becomes yaw and vertical input becomes negated pitch; a delta of
			// (2,3,0) adds (-3,2,0) to the Euler angles.
			m_Transform.eulerAngles += new Vector3(-angleDelta.y, angleDelta.x, angleDelta.z);

			m_Transform.eulerAngles = ClampVertical(m_Transform.eulerAngles);
		}

		public override Ray GetShootingRay()
		{
			Ray cameraRay = g.CameraMgr.GetLastValidCenterCameraRay();
			// The origin is pushed 0.5 units forward along the ray from the pivot position.
			cameraRay.origin = m_Transform.position +  cameraRay.direction * 0.5f;
			return cameraRay;
		}

		public override Vector3 GetHangingInTheAirBuildingPosition( Ray ray, Vector3 playerPosition, float maxDistBeforeHangingInTheAir )
		{
			// Project the mouse ray on the plane that the player and the camera center define. This is to limit the possible distance of the hanging building
			// 1. Build a plane between the camera forward vector and player position
			// 2. Project the ray direction on this plane
			Vector3 PlayerToRayOriginVector = playerPosition - ray.origin;
			// This is the point on the ray closest to the player: origin plus direction times the
			// projection of the player offset onto the normalized direction.
			Vector3 ProjectedPosAlongTheRay = ray.origin + ray.direction * Vector3.Dot( PlayerToRayOriginVector, ray.direction );
			float DistBetweenProjectedPosAndPlayerPos = Vector3.Distance( playerPosition, ProjectedPosAlongTheRay );
			// This is the distance along the ray from the closest point to the sphere of radius
			// maxDist around the player. With maxDist 5 and a perpendicular distance of 3,
			// sqrt(25-9)=4. The Abs avoids NaN when the ray passes outside the sphere.
			float ProjectedDistance = Mathf.Sqrt(Mathf.Abs( maxDistBeforeHangingInTheAir * maxDistBeforeHangingInTheAir - DistBetweenProjectedPosAndPlayerPos * DistBetweenProjectedPosAndPlayerPos ));
			Vector3 FinalPosition = ProjectedPosAlongTheRay + ray.direction * ProjectedDistance;
			Vector3 rayCameraToBuilding = FinalPosition - base.transform.position;
			RaycastHit hitInfo;
			// If terrain or a building lies between the camera and the computed point, the nearer
			// hit point is returned instead.
			if( Physics.Raycast( new Ray(base.transform.position, rayCameraToBuilding), out hitInfo, rayCameraToBuilding.magnitude, g.Constant.LayerTerrainMask | g.Constant.LayerBuildingsMask ) )
			{
				return hitInfo.point;
			}

			return FinalPosition;
		}

		public override Vector3 camPivotEulerRot
		{
			get { return m_Transform.eulerAngles; }
		}

		//-------------------------------------------------
		//
		//-------------------------------------------------

		private Vector3 ClampVertical(Vector3 rot)
		{
			// The x angle (pitch) is held in this variable and converted to a signed form before
			// clamping to -73..85 and converting back; if 280 maps to -80, the clamp yields -73.
			float newZ = CTools.AngleToSigned180(rot.x);
			newZ = Mathf.Clamp(newZ, CAMERA_VROT_MIN, CAMERA_VROT_MAX);
			newZ = CTools.SignedAngle180To360( newZ );
            Vector3 newRot = new Vector3( newZ, rot.y, rot.z );

			return newRot;
		}

		/// <summary>
		/// Store current view for later use
		/// </summary>
		/// <param name="val"></param>
		internal void StoreView(int val)
		{
			// This stores the visible transform, not the pivot, so a pose reached mid-movement is
			// captured as shown.
			Tuple<Vector3, Quaternion> storedView = new Tuple<Vector3, Quaternion>();
			storedView.first = transform.position;
			storedView.second = transform.rotation;
			m_StoredViews[val] = storedView;
		}

		internal void StopMovement()
		{
			if (m_Moving)
			{
				m_Moving = false;
				m_Transform.position = transform.position;
				m_Transform.rotation = transform.rotation;
			}
		}

		internal bool RunCamera(string[] bits, out string errorMessage)
		{
			bool hasTimeParameter;
			m_MovementInstructions = MovementInstruction.ParseCommand(bits, this.m_StoredViews, out hasTimeParameter, out errorMessage);
			// By this point the parser has already replaced the instruction list and set
			// errorMessage.
			if (!hasTimeParameter)
			{
				return false;
			}

			this.m_MovementInstructionId = 0;
			this.m_MovementInstructionTime = 0f;
			// The first instruction is started and sampled at zero time so the first frame shows
			// its start pose; an empty list throws here.
			this.m_MovementInstructions[0].Start();
			this.m_MovementInstructions[0].Update(0f, out this.m_MovingPosition, out this.m_MovingRotation);
			this.m_Moving = true;
			return true;
		}

		/// <summary>
		/// Move object by movement instructions
		/// </summary>
		private void MoveByInstructions()
		{
			// Once the id reaches Count, the pose stays on the last sample until StopMovement is
			// called.
			if (this.m_MovementInstructionId < this.m_MovementInstructions.Count)
			{
				if (this.m_MovementInstructionId < 0)
				{
					// For a negative id, time accumulates; past one second, the id rises by one
					// per frame, and instruction 0 is not Started on this path.
					this.m_MovementInstructionTime += Time.deltaTime;
					if (this.m_MovementInstructionTime > 1f)
					{
						this.m_MovementInstructionId++;
					}
				}
				else
				{
					// A positive return value is unused time after the instruction finished. It
					// starts and feeds the next instruction, so a 0.05 s frame with 0.02 s
					// remaining passes 0.03 s on, possibly through several instructions.
					float leftoverTime = this.m_MovementInstructions[this.m_MovementInstructionId].Update(Time.deltaTime, out this.m_MovingPosition, out this.m_MovingRotation);
					while (leftoverTime > 0f)
					{
						this.m_MovementInstructionId++;
						if (this.m_MovementInstructionId >= this.m_MovementInstructions.Count)
						{
							break;
						}
						this.m_MovementInstructions[this.m_MovementInstructionId].Start();
						leftoverTime = this.m_MovementInstructions[this.m_MovementInstructionId].Update(leftoverTime, out this.m_MovingPosition, out this.m_MovingRotation);
					}
				}
				transform.position = this.m_MovingPosition;
				transform.rotation = this.m_MovingRotation;
			}
		}

		//----------------------

		public override void LookAtSky()
		{
			base.LookAtSky();

			// The pose is fixed 550 units above the origin, pitched -90 degrees to face straight
			// up.
			transform.position = new Vector3(0, 550, 0);
			transform.eulerAngles = new Vector3(-90, 0, 0);
		}
	}

}
