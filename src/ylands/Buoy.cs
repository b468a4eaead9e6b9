/*
 * Models one floating point of a boat. It tracks a buoyancy scale that sinking lowers toward zero.
 * It measures vertical velocity from the change in position between physics steps, and stores the
 * latest force and where it acts. A child particle system, if there is one, shows a wake. Its
 * emission and start speed are scaled from the base values captured in Start.
 */
using UnityEngine;

namespace ylands
{
	public class Buoy : MonoBehaviour
	{
		private BoatController _owner;

		private float _buoyancyScale = 1f;

		private Vector3 _force;

		private Vector3 _lastPosition;

		private Vector3 _forcePosition;

		private ParticleSystem _particleSystem;

		private float _particleEmission;

		private float _particleSpeed;

		private float _sinkingSpeed;

		public float BuoyancyScale
		{
			get
			{
				return _buoyancyScale;
			}
		}

		public BoatController Owner
		{
			set
			{
				_owner = value;
			}
		}

		public void StartSinking(float sinkingSpeed)
		{
			_sinkingSpeed = sinkingSpeed;
		}

		public void UpdateSinking()
		{
			// Falls by sinkingSpeed per second once StartSinking is called, and is clamped at 0. A
			// sinking speed of 0.5 empties a full scale of 1 in two seconds.
			_buoyancyScale -= _sinkingSpeed * Time.deltaTime;
			_buoyancyScale = Mathf.Max(0f, _buoyancyScale);
		}

		public void Start()
		{
			_lastPosition = base.transform.position;
			_particleSystem = GetComponentInChildren<ParticleSystem>();
			// Missing particles are allowed; UpdateParticleSystem then does nothing.
			if ((bool)_particleSystem)
			{
				_particleEmission = _particleSystem.emission.rateOverTimeMultiplier;
				_particleSpeed = _particleSystem.main.startSpeedMultiplier;
			}
		}

		public Vector3 GetVelocityAndUpdatePosition()
		{
			// Uses fixedDeltaTime, so this should be called once per physics step; calling it more
			// often would overstate the speed.
			Vector3 result = (base.transform.position - _lastPosition) / Time.fixedDeltaTime;
			_lastPosition = base.transform.position;
			// Only the vertical part is kept.
			result.x = 0f;
			result.z = 0f;
			return result;
		}

		public void UpdateForce(Vector3 force, Vector3 forcePosition)
		{
			_force = force;
			_forcePosition = forcePosition;
		}

		public void UpdateParticleSystem(bool submerged, float speed, float speedRatio, bool reversing)
		{
			if ((bool)_particleSystem)
			{
				ParticleSystem.EmissionModule emission = _particleSystem.emission;
				ParticleSystem.MainModule main = _particleSystem.main;
				// Particles show only when the buoy is submerged, not reversing, and faster than
				// 1. With a base emission of 10 and speedRatio 0.5, emission becomes 5.
				if (submerged && !reversing && speed > 1f)
				{
					emission.rateOverTimeMultiplier = _particleEmission * speedRatio;
					main.startSpeedMultiplier = _particleSpeed * speedRatio;
					emission.enabled = true;
				}
				else
				{
					emission.enabled = false;
				}
			}
		}
	}
}
