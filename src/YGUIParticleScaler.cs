/*
 * Scales the start size and start speed of every child particle system by this object's local
 * scale, relative to the values captured in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class YGUIParticleScaler : MonoBehaviour
{

    /// <summary>
    /// Holds two entries per particle system, size then speed, which UpdateScale reads back in
    /// pairs, so the set and order of child systems must match what Awake found.
    /// </summary>
    private List<float> initialSizes = new List<float>();

    private float _lastAppliedScale = -1f;

    void Awake()
    {
        var particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();

        foreach (var particle in particleSystems)
        {
            particle.GetComponent<Renderer>().sortingLayerName = "Particles";
            initialSizes.Add(particle.main.startSizeMultiplier);
            initialSizes.Add(particle.main.startSpeedMultiplier);
        }
    }

    public void UpdateScale()
    {
        if (initialSizes.Count == 0)
            return;

        var index = 0;
        var particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();

        // Example: a uniform local scale of 100 gives a magnitude of about 173.2 and a scale of
        // 1.732.
        float scale = gameObject.transform.localScale.magnitude / 100;

        if (_lastAppliedScale == scale)
        {
            return;
        }
        _lastAppliedScale = scale;

        foreach (var particle in particleSystems)
        {
            var main = particle.main;

            main.startSizeMultiplier = initialSizes[index++] * scale;
            main.startSpeedMultiplier = initialSizes[index++] * scale;
        }
    }
}
