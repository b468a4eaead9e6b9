/*
 * Replays a particle system every SecondsPerParticle seconds, using the assigned system or the
 * first one found among the children.
 */
using UnityEngine;

namespace ylands
{
	public class ParticleManager : MonoBehaviour
	{
		[Tooltip("Play particle every n seconds")]
		public float SecondsPerParticle;

		[Tooltip("Optional, if empty -> script will find first particle system in the children")]
		public ParticleSystem _particleSystem;

		private UnstoppablePassiveTimer _timer;

		void Start()
		{
			if (_particleSystem == null)
			{
				_particleSystem = this.GetComponentInChildren<ParticleSystem>();
			}

			if (_particleSystem != null)
			{
				var main = _particleSystem.main;
				// Looping is switched off, so each Play gives a single run that the timer then
				// restarts.
				main.loop = false;
			}

			_timer = new UnstoppablePassiveTimer();
			_timer.Start(SecondsPerParticle);
		}

		void Update()
		{
			// The system also restarts whenever the timer is not running.
			if (_timer.HasExpired() || !_timer.IsRunning())
			{
				_timer.Start(SecondsPerParticle);
				if (_particleSystem != null)
				{
					_particleSystem.Play();
				}
			}
		}

	}
}
