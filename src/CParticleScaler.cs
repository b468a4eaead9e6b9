/*
 * Scales the start speed and start size of every particle system under this object, including
 * inactive ones. Each change multiplies the current values by the ratio of the new scale to the
 * previous one.
 */
using System.Collections.Generic;
using UnityEngine;

public class CParticleScaler : MonoBehaviour
{
	private ParticleSystem.MainModule[] _particles;  
	private float _scale = 1.0f;

	private void Awake()
	{
		List<ParticleSystem> allParticlesInInventory = StaticListInstance<ParticleSystem>.ClearAndGet();
		GetComponentsInChildren(true, allParticlesInInventory);
		// Only the main modules are kept; the scratch list is cleared at the end so it keeps no
		// references.
		_particles = new ParticleSystem.MainModule[allParticlesInInventory.Count];  

		for (int i = 0; i < allParticlesInInventory.Count; i++)
		{
			_particles[i] = allParticlesInInventory[i].main;  
		}  

		allParticlesInInventory.Clear();
	}

	public void UpdateScale(float scale)
	{
		if (_scale == scale)
		{
			return;
		}

		// The factor is relative, e.g. going from scale 2 to 3 multiplies the current values by
		// 1.5, so chained calls match a single jump from scale 1.
		double scaleFactor = (double) scale / _scale;
		_scale = scale;
		for (int i = 0; i < _particles.Length; i++)
		{
		  _particles[i].startSpeedMultiplier = (float) (_particles[i].startSpeedMultiplier * scaleFactor);
		  _particles[i].startSizeMultiplier = (float) (_particles[i].startSizeMultiplier * scaleFactor);
		}
	}
}
