using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Pools step and jump particle systems per voxel type under one shared parent object.
    /// </summary>
    public class CUnitParticle : CUnitTool
    {
        private IDictionary<Voxel, List<ParticleSystem>> PooledStepParticleSystem = new Dictionary<Voxel, List<ParticleSystem>>();
        private IDictionary<Voxel, List<ParticleSystem>> PooledJumpParticleSystem = new Dictionary<Voxel, List<ParticleSystem>>();

        /// <summary>
        /// Returns a particle system from the list that is not playing. Otherwise it finds which
        /// voxel owns the list and creates a new instance from that voxel's prefab, so a pool only
        /// grows.
        /// </summary>
        protected ParticleSystem getUnusedPS(List<ParticleSystem> psList, bool jump)
        {
            foreach (var ps in psList)
            { 
                if (!ps.isPlaying)
                {
                    return ps;
                }
            }

            // Unused particle was not found
            Voxel vox;
            if (jump)
            {
                vox = PooledJumpParticleSystem.FirstOrDefault(x => x.Value == psList).Key;
            }
            else
            {
                vox = PooledStepParticleSystem.FirstOrDefault(x => x.Value == psList).Key;
            }

            PrefabReference ps_prefab = GetVoxelParticle(vox, jump);

            // No usable particle was not found, create another one
            GameObject stepParticleGo = UnityEngine.Object.Instantiate(ps_prefab.Prefab);
            stepParticleGo.transform.SetParent(m_ParentObject.transform);
            stepParticleGo.name = ps_prefab.Prefab.name + "_" + vox.Name;
            psList.Add(stepParticleGo.GetComponent<ParticleSystem>());
            return psList.Last();
        }

        /// <summary>
        /// Returns the pool list for the voxel and creates an empty one on first use.
        /// </summary>
        protected List<ParticleSystem> getPooledList(Voxel vox, bool jump)
        {
            List<ParticleSystem> psList;
            if (jump)
            {
                // Attempt to get pooled objects from dictionary
                if (PooledJumpParticleSystem.TryGetValue(vox, out psList))
                {
                    return psList;
                }

                // No object exists, create a list and insert it to dictionary
                PooledJumpParticleSystem.Add(new KeyValuePair<Voxel, List<ParticleSystem>>(vox, new List<ParticleSystem>()));
                return PooledJumpParticleSystem.Last().Value;
            }

            // Attempt to get pooled objects from dictionary
            if (PooledStepParticleSystem.TryGetValue(vox, out psList))
            {
                return psList;
            }

            // No object exists, create a list and insert it to dictionary
            PooledStepParticleSystem.Add(new KeyValuePair<Voxel, List<ParticleSystem>>(vox, new List<ParticleSystem>()));
            return PooledStepParticleSystem.Last().Value;
        }

        public virtual void ShowFootstepParticle(bool left, bool force = false)
        {

        }

        protected ParticleSystem getUnusedParticleSystem(Voxel voxel, bool jump)
        {
            List<ParticleSystem> psList = getPooledList(voxel, jump);

            // This should always return some value, but it is possible that no values will be found in the list
            // its ether empty or lists are full of effectively playing particle systems
            return getUnusedPS(psList, jump);
        }

        /// <summary>
        /// Steps look up the prototype's step particles. A non-water voxel with no entry falls back
        /// to the default, while water gets none. Jumps fall back to the default for any voxel. A
        /// null voxel gives an empty reference.
        /// </summary>
        protected PrefabReference GetVoxelParticle(Voxel stepVoxel, bool jump)
        {
            // Get any possible reference of step particle. 
            // There should always be default particle, because unit cannot walk on unknown voxel.
            // When walking on water then water particle should be set.
            PrefabReference prefab = new PrefabReference();

            // Limit references only to step particles
            if (stepVoxel != null) {
                if (!jump && !m_UnitPrototype.StepParticles.TryGetValue(stepVoxel, out prefab)) {
                    if (!IsWater(stepVoxel)) {
                        prefab = m_UnitPrototype.DefaultParticle;
                    }
                }
                else if (jump && !m_UnitPrototype.JumpParticles.TryGetValue(stepVoxel, out prefab)) {
                    prefab = m_UnitPrototype.DefaultParticle;
                }
            }
            return prefab;
        }

        public virtual void ShowFootstepParticle()
        {

        }
    }
}
