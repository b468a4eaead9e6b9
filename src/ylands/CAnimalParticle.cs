using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
/// <summary>
/// This class controls particles for a particular animal particle prefab.
/// 
/// The particles are dimmed according to the light intensity at the animal's position.
/// </summary>
class CAnimalParticle : MonoBehaviour
{
    #region Class
    class ParticleData
    {
        #region Fields
        public ParticleSystem particle;
        public Color initStartColor;
        #endregion

        #region Methods
        public ParticleData(ParticleSystem particle , Color initStartColor)
        {
            this.particle = particle;
            this.initStartColor = initStartColor;
        }
        #endregion;
    }
    #endregion

    #region Attributes
    List<ParticleData> m_particles = new List<ParticleData>();
    /// <summary>
    /// Particles show only within 20 units of the active camera.
    /// </summary>
    const float EnableSqDistanceToCamera = 20 * 20;
    #endregion

    #region Methods
    /// <summary>
    /// Clears the particles.
    /// </summary>
    public void ClearParticles()
    {
        m_particles.Clear();
    }

    /// <summary>
    /// Adds my particle.
    /// </summary>
    /// <param name="particle">Particle.</param>
    public void AddParticle(ParticleSystem particle)
    {
        //Add particle
        m_particles.Add(new ParticleData(particle, particle.main.startColor.color));
    }

    void Start()
    {
        StartCoroutine(UpdateParticles());
    }

    IEnumerator UpdateParticles()
    {
        // Polls every 5 seconds until a camera exists.
        while (g.CameraMgr == null || g.CameraMgr.activeCamera == null)
        {
            yield return YieldersUtil.WaitForSeconds(5);
        }

        while (!g.IsCleaningUp)
        {
            bool enable = (g.CameraMgr.activeCamera.transform.position - transform.position).sqrMagnitude < EnableSqDistanceToCamera;

            for (int i = 0; i < m_particles.Count; i++)
            {
                var main = m_particles[i].particle.main;
                // All particles are cleared first, so out of range they stay invisible.
                main.startColor = Color.clear;
            }

            if (enable)
            {
                float sunLightIntensity = CSingleton<CGameTimeManager>.Instance.SunLightIntensity;
                // Local light and sunlight are summed and capped at one, so alpha is never scaled
                // above its original value.
                float normalizedIntensity = Mathf.Clamp01(LightUtils.GetLightIntensity(transform.position) + sunLightIntensity);

                for (int i = 0; i < m_particles.Count; i++)
                {
                    ParticleData data = m_particles[i];
                    Color color = data.initStartColor;
                    color.a *= normalizedIntensity;

                    var main = data.particle.main;
                    main.startColor = color;
                }
            }

            // Colours refresh once per second, not every frame.
            yield return YieldersUtil.WaitForSeconds(1);
        }
    }
    #endregion
}
}
