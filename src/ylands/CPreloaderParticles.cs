/*
 * Freeze turns off emission on each listed particle system; particles already emitted are left to
 * finish.
 */
using UnityEngine;

namespace ylands
{
	public class CPreloaderParticles : MonoBehaviour
	{

		public ParticleSystem[] m_ParticleSystems;

		public void Freeze()
		{
			foreach (ParticleSystem ps in m_ParticleSystems)
			{
				ParticleSystem.EmissionModule em = ps.emission;
				em.enabled = false;
			}
		}
	}
}
