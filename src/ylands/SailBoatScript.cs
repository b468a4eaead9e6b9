/*
 * Drives a sailing boat's visuals. It turns the spar to follow the wind relative to the hull, and
 * swaps the furled and full sail meshes when movement starts and ends. It also passes the wind
 * strength to the sail and flag animators and sets the rudder from the controlling player. The
 * component stays disabled, so Update does not run, until a model is attached.
 */
using UnityEngine;

namespace ylands
{
	public class SailBoatScript : BoatScript
	{
		private const float MIN_SPAR_Y_ROTATION = -40f;

		private const float MAX_SPAR_Y_ROTATION = 40f;

		private Transform _spar;

		private Transform _sail;

		private Transform _foldingSail;

		private WindIndicator _flagSimulation;

		protected void Awake()
		{
			base.Awake();
			// These child paths must exist in the boat's prefab; Find returns null otherwise and
			// the call here fails.
			_spar = base.transform.Find("Boat_M_size_Spar/Root_Spar/Rot_Spar").transform;
			_sail = base.transform.Find("Boat_M_size_Spar/Boat_M_size_Sail").transform;
			_foldingSail = _foldingSail ?? base.transform.Find("Boat_M_size_Spar/Boat_M_size_Folding_Sail").transform;
			Animator animator = base.transform.Find("Boat_M_size_Spar").GetComponent<Animator>();
			_boatAnimation = animator.gameObject.AddMissingComponent<BoatAnimation>();
			_boatAnimation.SailsAnimator = animator;
			_flagSimulation = base.transform.GetComponentInChildren<WindIndicator>();
			_boatAnimation.FlagAnimator = base.transform.Find("Boat_Flag").GetComponent<Animator>();
			_boatAnimation.RudderAnimator = base.transform.Find("Boat_M_size").GetComponent<Animator>();
			// Stays off until OnModelAttached gives the animation its Boat.
			base.enabled = false;
		}

		protected override void OnModelAttached()
		{
			base.OnModelAttached();
			_boatAnimation.Boat = base.Boat;
			base.enabled = true;
		}

		protected override void OnModelDetached()
		{
			_boatAnimation.Boat = null;
			base.OnModelDetached();
			base.enabled = false;
		}

		private void Update()
		{
			// The spar angle comes from the boat's yaw plus the wind manager's yaw.
			_spar.localEulerAngles = new Vector3(_spar.localEulerAngles.x, GetSparRotationY(base.Boat.Transform.localEulerAngles.y + CSingleton<WindManager>.Instance.transform.localEulerAngles.y), _spar.localEulerAngles.z);
			UpdateSailor();
			HandleSounds();
			// A boat that cannot be driven but is still moving uses a wind coefficient of 5;
			// otherwise it is 1.
			if (base.Vehicle.IsCurrentlyAvailableToDrive())
			{
				SetWindParamAccordingToWindDirection();
			}
			else if (base.Motion.bMoving)
			{
				SetWindParamAccordingToWindDirection(5f);
			}
			else
			{
				SetWindParamAccordingToWindDirection();
			}
			UpdateCurrentVoxel();
		}

		/// <summary>
		/// Inside 140..220 degrees the result falls linearly from 40 to -40 (150 gives 30). When
		/// the opposite direction is in that band, y itself is returned (0 gives 0). Otherwise the
		/// nearer limit is used: 100 gives 40 and 250 gives 320. C# % keeps the sign, so negative
		/// input stays negative.
		/// </summary>
		private float GetSparRotationY(float y)
		{
			y %= 360f;
			if (y >= 140f && y <= 220f)
			{
				return 40f - (y - 140f);
			}
			if ((y + 180f) % 360f >= 140f && (y + 180f) % 360f <= 220f)
			{
				return y;
			}
			if (y - 40f < 320f - y)
			{
				return 40f;
			}
			return 320f;
		}

		private void SetWindParamAccordingToWindDirection(float movingCoef = 1f)
		{
			_boatAnimation.SetWindParams(movingCoef);
			_flagSimulation.SetWindParams(movingCoef);
		}

		public void MovementStart()
		{
			// Either sail mesh may be missing, so each one is checked before it is toggled.
			if ((bool)_foldingSail)
			{
				_foldingSail.gameObject.SetActive(false);
			}
			if ((bool)_sail)
			{
				_sail.gameObject.SetActive(true);
			}
		}

		public void SetSailsAnim(bool down)
		{
			_boatAnimation.SetSailsAnim(down);
		}

		public void MovementEnd()
		{
			if ((bool)_foldingSail)
			{
				_foldingSail.gameObject.SetActive(true);
			}
			if ((bool)_sail)
			{
				_sail.gameObject.SetActive(false);
			}
		}

		public void SetSails(bool down)
		{
			_boatAnimation.SetSailsAnim(down);
		}

		public override void HandleMovementStart()
		{
			MovementStart();
		}

		public override void HandleMovementEnd()
		{
			MovementEnd();
		}

		public override void UpdateVehicleControls()
		{
			base.Boat.VehicleControls = new ShipControls(base.Boat);
		}

		public override void StopControlling()
		{
			base.StopControlling();
			// Leaving control resets the sails animation with false.
			SetSails(false);
		}

		internal override void UpdateSailor(bool inertia = false)
		{
			base.UpdateSailor(inertia);
			// With no controlling player the rudder animation is off and gets a zero velocity.
			if (base.Boat.ControllingPlayer == null)
			{
				_boatAnimation.SetRudderAnim(false, Vector2.zero);
			}
			else
			{
				_boatAnimation.SetRudderAnim(true, base.Boat.ControllingPlayer.FacingRelativeTravelVelocity);
			}
		}
	}
}
