/*
 * Stops and restarts motion in the world when game time is paused, covering every entity except
 * animals and players, plus the energy beam particle systems. Freezing pauses playing particle
 * systems, disables enabled animators and makes non-kinematic rigidbodies kinematic. It records
 * exactly what it changed, per entity Uid, so unfreezing touches only those objects. FreezeTime is
 * the entry point: it flips PauseGameTime, hands animals to the animal simulation, runs
 * FreezeEntities and notifies vegetation sway. While time stays paused, the attach hook freezes
 * models that appear, and the detach hook restores particles and animators of models that leave.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    public static class FreezeTimeHelper
    {
        /// <summary>
        /// Beam particle systems paused during the freeze, kept in one list because they are not
        /// tied to an entity Uid.
        /// </summary>
        static List<ParticleSystem> frozenEnergyBeams;
        /// <summary>
        /// Particle systems this helper paused, per entity Uid; systems already paused are not
        /// listed, so unfreezing leaves them paused.
        /// </summary>
        static private Dictionary<Yuid, List<ParticleSystem>> frozenParticleSystems;
        /// <summary>
        /// Animators this helper disabled, per entity Uid; ones already disabled are left out and
        /// stay disabled after unfreezing.
        /// </summary>
        static private Dictionary<Yuid, List<Animator>> frozenAnimators;
        /// <summary>
        /// Bodies made kinematic per entity Uid, each with the velocity and angular velocity it
        /// had; bodies that were already kinematic are not recorded.
        /// </summary>
        static private Dictionary<Yuid, List<Tuple<Rigidbody, Vector3, Vector3>>> frozenRigidbodies;

        /// <summary>
        /// Pauses the playing particle systems under the entity, inactive children included, and
        /// records them under its Uid, replacing any earlier record. A caller may pass a list to
        /// fill, so a loop over many entities can reuse one buffer.
        /// </summary>
        static void FreezeParticlesOnEntity(CEntityScript entity, List<ParticleSystem> particleSystems = null)
        {
            if (particleSystems == null)
            {
                particleSystems = new List<ParticleSystem>();
            }
            entity.transform.GetComponentsInChildren<ParticleSystem>(true, particleSystems);
            if (particleSystems.Count != 0)
            {
                List<ParticleSystem> pausedSystems = new List<ParticleSystem>();
                for (int i = 0; i < particleSystems.Count; i++)
                {
                    if (particleSystems[i].isPlaying)
                    {
                        pausedSystems.Add(particleSystems[i]);
                        // Pause(false) affects only this system; its children are in the collected
                        // list and get their own iteration.
                        particleSystems[i].Pause(false);
                    }
                }
                lock (frozenParticleSystems)
                {
                    frozenParticleSystems[entity.Entity.Uid] = pausedSystems;
                }
            }
        }

        /// <summary>
        /// Disables the enabled animators under the entity, inactive children included, and records
        /// them under its Uid, replacing any earlier record.
        /// </summary>
        static void FreezeAnimatorsOnEntity(CEntityScript entity, List<Animator> animators = null)
        {
            if (animators == null)
            {
                animators = new List<Animator>();
            }
            entity.transform.GetComponentsInChildren<Animator>(true, animators);
            if (animators.Count != 0)
            {
                List<Animator> disabledAnimators = new List<Animator>();
                for (int i = 0; i < animators.Count; i++)
                {
                    if (animators[i].enabled)
                    {
                        disabledAnimators.Add(animators[i]);
                        animators[i].enabled = false;
                    }
                }
                lock (frozenAnimators)
                {
                    frozenAnimators[entity.Entity.Uid] = disabledAnimators;
                }
            }
        }

        /// <summary>
        /// Makes every non-kinematic rigidbody under the entity kinematic so physics stops moving
        /// it, keeping its velocities for the restore.
        /// </summary>
        static void FreezeRigidbodiesOnEntity(CEntityScript entity)
        {
            List<Rigidbody> rigidbodies = new List<Rigidbody>();
            entity.transform.GetComponentsInChildren<Rigidbody>(true, rigidbodies);
            if (rigidbodies.Count != 0)
            {
                List<Tuple<Rigidbody, Vector3, Vector3>> movingBodies = new List<Tuple<Rigidbody, Vector3, Vector3>>();
                for (int i = 0; i < rigidbodies.Count; i++)
                {
                    if (!rigidbodies[i].isKinematic)
                    {
                        // Velocities are read before isKinematic is set; a body falling at (0, -5,
                        // 0) gets (0, -5, 0) back on unfreeze.
                        movingBodies.Add(new Tuple<Rigidbody, Vector3, Vector3>(rigidbodies[i], rigidbodies[i].velocity, rigidbodies[i].angularVelocity));
                        rigidbodies[i].isKinematic = true;
                    }
                }
                lock (frozenRigidbodies)
                {
                    frozenRigidbodies[entity.Entity.Uid] = movingBodies;
                }
            }
        }

        /// <summary>
        /// While game time is paused, freezes a newly attached model so it does not move in a
        /// stopped world. Animals are skipped because FreezeTime hands them to the animal
        /// simulation, and players are never frozen.
        /// </summary>
        public static void OnEntityModelAttached(CEntityScript script)
        {
            if (script is CAnimalScript)
                return;

            if (script is CPlayerScript)
                return;

            if (g.GameState.World.Time.PauseGameTime)
            {
                FreezeParticlesOnEntity(script, null);
                FreezeAnimatorsOnEntity(script, null);
                FreezeRigidbodiesOnEntity(script);
            }
        }

        /// <summary>
        /// While time is paused, resumes the particle systems and re-enables the animators recorded
        /// for the entity, then drops those records so a later unfreeze does not touch them again.
        /// </summary>
        public static void OnEntityModelDetached(CEntityScript script)
        {
            if (!g.GameState.World.Time.PauseGameTime)
            {
                return;
            }
            if (script is CAnimalScript)
                return;

            if (script is CPlayerScript)
                return;

            lock (frozenParticleSystems)
            {
                List<ParticleSystem> pausedSystems;
                if (frozenParticleSystems.TryGetValue(script.Entity.Uid, out pausedSystems))
                {
                    for (int j = 0; j < pausedSystems.Count; j++)
                    {
                        if (pausedSystems[j] != null)
                        {
                            pausedSystems[j].Play(false);
                        }
                    }
                    frozenParticleSystems.Remove(script.Entity.Uid);
                }
            }

            lock (frozenAnimators)
            {
                List<Animator> disabledAnimators;
                if (frozenAnimators.TryGetValue(script.Entity.Uid, out disabledAnimators))
                {
                    for (int k = 0; k < disabledAnimators.Count; k++)
                    {
                        if (disabledAnimators[k] != null)
                        {
                            disabledAnimators[k].enabled = true;
                        }
                    }
                    frozenAnimators.Remove(script.Entity.Uid);
                    return;
                }
            }
        }

        /// <summary>
        /// Pauses a beam created while time is paused. It considers only a playing root, then
        /// pauses that root and each playing child and adds them to the beam list, which unfreezing
        /// resumes and empties.
        /// </summary>
        public static void OnEnergyBeamAdded(ParticleSystem beamParticle)
        {
            if (!g.GameState.World.Time.PauseGameTime)
            {
                return;
            }
            lock (frozenEnergyBeams)
            {
                if (beamParticle.isPlaying)
                {
                    ParticleSystem[] beamSystems = beamParticle.GetComponentsInChildren<ParticleSystem>();
                    for (int i = 0; i < beamSystems.Length; i++)
                    {
                        if (beamSystems[i].isPlaying)
                        {
                            frozenEnergyBeams.Add(beamSystems[i]);
                            beamSystems[i].Pause(false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// With freeze true, creates the record collections on first use, then freezes every entity
        /// script under the world engine root, inactive ones included. After that it pauses the
        /// playing systems under the ray root. With no engine, only beams are frozen. With freeze
        /// false, it restores from every record and clears all four collections.
        /// </summary>
        static void FreezeEntities(bool freeze)
        {
            if (freeze)
            {
                if (frozenParticleSystems == null)
                {
                    frozenAnimators = new Dictionary<Yuid, List<Animator>>();
                    frozenParticleSystems = new Dictionary<Yuid, List<ParticleSystem>>();
                    frozenEnergyBeams = new List<ParticleSystem>();
                    frozenRigidbodies = new Dictionary<Yuid, List<Tuple<Rigidbody, Vector3, Vector3>>>();
                }
                CEntityScript[] entityScripts = EmptyArray<CEntityScript>.Instance;
                TerrainEngine.WorldEngine engine = g.World.Engine;
                if (engine != null)
                {
                    entityScripts = engine.RootGameObject.GetComponentsInChildren<CEntityScript>(true);
                }
                List<ParticleSystem> particleSystems = new List<ParticleSystem>();
                List<Animator> animators = new List<Animator>();
                for (int i = 0; i < entityScripts.Length; i++)
                {
                    if (entityScripts[i] is CAnimalScript)
                        continue;

                    if (entityScripts[i] is CPlayerScript)
                        continue;

                    FreezeParticlesOnEntity(entityScripts[i], particleSystems);
                    FreezeAnimatorsOnEntity(entityScripts[i], animators);
                    FreezeRigidbodiesOnEntity(entityScripts[i]);
                    particleSystems.Clear();
                }
                lock (frozenEnergyBeams)
                {
                    ParticleSystem[] beamSystems = SegmentParticleRay.RayGameObjectRoot.GetComponentsInChildren<ParticleSystem>();
                    for (int j = 0; j < beamSystems.Length; j++)
                    {
                        if (beamSystems[j].isPlaying)
                        {
                            frozenEnergyBeams.Add(beamSystems[j]);
                            beamSystems[j].Pause(false);
                        }
                    }
                    return;
                }
            }
            // Entries can refer to objects destroyed during the freeze. Particle systems, animators,
            // beams and bodies are null-checked before use.
            lock (frozenParticleSystems)
            {
                foreach (List<ParticleSystem> pausedSystems in frozenParticleSystems.Values)
                {
                    for (int k = 0; k < pausedSystems.Count; k++)
                    {
                        if (!(pausedSystems[k] == null))
                        {
                            pausedSystems[k].Play(false);
                        }
                    }
                }
                frozenParticleSystems.Clear();
            }
            lock (frozenAnimators)
            {
                foreach (List<Animator> disabledAnimators in frozenAnimators.Values)
                {
                    for (int l = 0; l < disabledAnimators.Count; l++)
                    {
                        if (disabledAnimators[l] != null)
                        {
                            disabledAnimators[l].enabled = true;
                        }
                    }
                }
                frozenAnimators.Clear();
            }
            lock (frozenEnergyBeams)
            {
                for (int m = 0; m < frozenEnergyBeams.Count; m++)
                {
                    // The Unity object test is false for destroyed components, so beams destroyed
                    // during the freeze are skipped.
                    if (frozenEnergyBeams[m])
                    {
                        frozenEnergyBeams[m].Play(false);
                    }
                }
                frozenEnergyBeams.Clear();
            }
            lock (frozenRigidbodies)
            {
                foreach (List<Tuple<Rigidbody, Vector3, Vector3>> movingBodies in frozenRigidbodies.Values)
                {
                    for (int n = 0; n < movingBodies.Count; n++)
                    {
                        // Only bodies this helper made kinematic are listed, so bodies kinematic
                        // before the freeze stay kinematic while these resume with their stored
                        // velocities.
                        if (movingBodies[n]._1 != null)
                        {
                            movingBodies[n]._1.isKinematic = false;
                            movingBodies[n]._1.velocity = movingBodies[n]._2;
                            movingBodies[n]._1.angularVelocity = movingBodies[n]._3;
                        }
                    }
                }
                frozenRigidbodies.Clear();
            }
        }
        static bool isFreezingOrUnfreezing = false;
        /// <summary>
        /// A call that asks for the current state returns at once, so repeated freeze calls do not
        /// overwrite the saved records. PauseGameTime is set before the entities are frozen, so the
        /// vegetation update and later entity hooks see the new state.
        /// </summary>
        public static void FreezeTime(bool freeze)
        {
            // We want to skip that if we are currently freezing/unfreezing time. Otherwise the vegetation sway will just bug out.
            if (g.GameState.World.Time.PauseGameTime == freeze || isFreezingOrUnfreezing)
            {
                return;
            }
            isFreezingOrUnfreezing = true;
            g.GameState.World.Time.PauseGameTime = freeze;
            g.World._animalSimulation.FreezeTimeForAnimals(freeze);
            FreezeEntities(freeze);
            VegetationAnimationController.Instance.OnVegetationSwayChange();
            isFreezingOrUnfreezing = false;
        }
    }

}
