/*
 * Flies a thrown grenade along a closed-form ballistic path and detonates it on its first
 * qualifying contact. Fire places the grenade at the ray origin and makes its collider a trigger
 * on the projectile layer. Fire also adds a kinematic rigidbody and a DontGoThroughThings guard,
 * then resets the flight time. FixedUpdate sets the position from the time since launch. Trigger
 * and collision contacts ask the TimedExplosive to explode, but only on the master.
 */
using UnityEngine;

namespace ylands
{
	public class GrenadeHandler : MonoBehaviour
	{
		private Entity _entity;

		private TimedExplosive _grenade;
		private Entity _owner;
		private Rigidbody _rigidBody;
		private Collider _collider;

		private float _tFromLaunch;
		private float _speed;
		private bool _useGravity;
		private Ray _ray;
		private DontGoThroughThings _dgts;
		private float _minDistanceToTravel;

		void Awake()
		{
			_collider = GetComponent<Collider>();
			// As a trigger, contacts raise OnTriggerEnter instead of producing a physical
			// response.
			_collider.isTrigger = true;
		}

		public void Fire(Ray ray,
			Entity owner,
			Entity entity,
			TimedExplosive grenade,
			int projectileDamage,
			float speed,
			bool useGravity,
			float minDistanceToTravel)
		{
			transform.position = ray.origin;
			transform.forward = ray.direction;

			_minDistanceToTravel = minDistanceToTravel;
			_collider.enabled = true;
			_rigidBody = gameObject.AddMissingComponent<Rigidbody>();
			// Kinematic, because FixedUpdate drives the position directly rather than through
			// forces.
			_rigidBody.isKinematic = true;
			_rigidBody.useGravity = false;
			_rigidBody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
			gameObject.layer = g.Constant.LayerProjectile;

			_dgts = gameObject.AddMissingComponent<DontGoThroughThings>();
			// Every layer except the projectile layers, so the guard ignores other projectiles.
			_dgts.layerMask = ~g.Constant.LayerProjectileMask;
			_dgts.sendTriggerMessage = true;
			_dgts.Reset();
			_dgts.enabled = true;
			_dgts.MinDistanceToTravel = minDistanceToTravel;
			_owner = owner;
			_entity = entity;
			_grenade = grenade;
			_ray = ray;
			_speed = speed;
			_useGravity = useGravity;
			_tFromLaunch = 0;

			TurnOffLODs();
		}

		private void TurnOffLODs()
		{
			var lodGroup = gameObject.GetComponent<LODGroup>();
			if (lodGroup) lodGroup.ForceLOD(0);
		}

		void FixedUpdate()
		{
			// A handler that was never fired has no owner and does nothing. Paused game time
			// freezes the flight, since t only advances on unpaused steps.
			if (_owner == null || g.GameState.World.Time.PauseGameTime)
				return;

			_tFromLaunch += Time.fixedDeltaTime;

			float t = _tFromLaunch;
			Vector3 startPos = _ray.origin;
			Vector3 dir = _ray.direction;
			Vector3 grav = new Vector3(0, -Physics.gravity.magnitude, 0);

			if (!_useGravity)
			{
				grav.y = 0;
			}

			// p = origin + dir*speed*t + grav*t²/2. Example: speed 20, a level direction and t 0.5
			// give 10 units forward and about 1.23 down.
			Vector3 newPos = startPos + dir*_speed*t + 0.5f*t*t*grav;
			transform.position = newPos;
			// Faces along the velocity, which is the derivative of the position formula.
			transform.forward = (_speed*dir + t*grav).normalized;

			if (_entity.Transform != null)
			{
				// Copies the moved transform back into the entity, so its stored position follows
				// the flight.
				_entity._LoadDataFromTransform();
			}
		}

		void OnTriggerEnter(Collider other)
		{
			// Contacts on the ignore-raycast layer are skipped. The travel threshold is compared
			// with the squared distance, so a value of 0.25 means 0.5 units from the origin.
			if ((other.gameObject.layer == g.Constant.LayerIgnoreRaycast) || ((_ray.origin - transform.position).sqrMagnitude < _minDistanceToTravel))
			{
				return;
			}

			if (g.IsMaster)
			{
				_grenade.Explode(_grenade.Owner, true);
			}
		}

		/// <summary>
		/// Solid collisions go through the same checks as triggers.
		/// </summary>
		void OnCollisionEnter(Collision collision)
		{
			Collider hit = collision.collider;
			OnTriggerEnter(hit);
		}
	}
}
