/*
 * Builds the visible particle effect for a PlayParticleEffectGLModule. Init replaces any earlier
 * children with a fresh, scaled instance of the effect prefab placed at this object's origin,
 * forces every particle system in it to loop, and starts or stops them from the module's active
 * flag. SetParticleEnable later toggles the same systems.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands;


public class CPlayParticleEffectGLModule : MonoBehaviour
{
    PlayParticleEffectGLModule m_Module;
    GameObject m_particlePrefab;
    ParticleSystem[] m_particles;
    
    public void Init(PlayParticleEffectGLModule module)
    {
        m_Module = module;

        //Remove all childs
        List<GameObject> childs = new List<GameObject>();
        foreach (Transform child in transform)
        {
            childs.Add(child.gameObject);
        }
        
        childs.ForEach(child =>
        {
            Destroy(child);
        });
        
        
        m_particlePrefab = Instantiate(m_Module.ParticleEffect.Particle.Particle.Prefab);
        CTools.ScaleParticleSystem(m_particlePrefab, m_Module.ParticleEffect.Scale);
        m_particlePrefab.transform.parent = transform;
        m_particlePrefab.transform.localPosition = Vector3.zero;
        
        //Loop
        m_particles = m_particlePrefab.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in m_particles)
        {
            ParticleSystem.MainModule main = p.main;
            main.loop=true;
        }
        
        SetParticleEnable(m_Module.IsActive);
    }
    
    /// <summary>
    /// Works on the systems Init gathered: true plays each one, false stops each one.
    /// </summary>
    internal void SetParticleEnable(bool value)
    {
        foreach (ParticleSystem p in m_particles)
        {
            if (value)
            {
                p.Play();
            }
            else
            {
                p.Stop();
            }
            
        }
    }
}
