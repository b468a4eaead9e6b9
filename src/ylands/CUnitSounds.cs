/*
 * Base audio for units: sounds come from the unit prototype and play through the audio manager,
 * and non-silent ones are also reported to the world's sound simulation with the unit as source.
 * PlayRandomSound adjusts the sound type by the prototype's weight before playing, while
 * PlayRandomSoundFixedType uses the type as given. Step sounds come from the voxel under the unit,
 * preferring water above it, with the prototype's default as fallback. Attaching subscribes to
 * damage so that hits with a source play the hurt sound.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

namespace ylands
{
    public class CUnitSounds : CUnitTool
    {
        protected Transform m_Transform;

        /// <summary>
        /// Same ID value as CUnitTool's private water ID.
        /// </summary>
        private AssetID m_WaterAssedID = new AssetID(2);
        private const float STEP_MAX_DIST_ADJ = 0.35f;

        /// <summary>
        /// This hides CUnitTool.Awake, so base.Awake is called explicitly to keep the shared
        /// StepParticles parent set up.
        /// </summary>
        private void Awake()
        {
            base.Awake();

            m_Transform = transform;
        }

        /// <summary>
        /// Called by name from animation events; unmapped names, or a prototype with no map, play
        /// nothing.
        /// </summary>
        public void OnAnimEventSoundPlay(string eventName)
        {
            AudioReference audioReference;
            if (m_UnitPrototype.AnimEventSounds != null && m_UnitPrototype.AnimEventSounds.TryGetValue(eventName, out audioReference))
            {
                PlayRandomSound(audioReference, CMasterMixer.GetSoundTypeForWeight(audioReference.SoundType, m_UnitPrototype.Weight));
            }
        }

        private void OnDamageTaken(DamageInstance damage)
        {
            if (damage.Source != null)
            {
                PlayRandomSound(m_UnitPrototype.OnDamageReceiveSound, CMasterMixer.GetSoundTypeForWeight(m_UnitPrototype.OnDamageReceiveSound.SoundType, m_UnitPrototype.Weight));
            }
        }

        #region Public methods

        public void PlayRandomSound(Vector3 position, AudioReference audio, ESoundType soundType)
        {
            soundType = CMasterMixer.GetSoundTypeForWeight(soundType, m_UnitPrototype.Weight);
            PlayRandomSoundFixedType(position, audio, soundType);
        }

        public void PlayRandomSoundFixedType(AudioReference audio, ESoundType soundType)
        {
            PlayRandomSoundFixedType(m_Transform.position, audio, soundType);
        }

        public void PlayRandomSoundFixedType(Vector3 position, AudioReference audio, ESoundType soundType)
        {
            // Silent strength only skips the world simulation; the clip still plays.
            if (audio.AudioStrength != AudioReference.AudioStrenghtType.Silent)
            {
                m_Unit.World.SimulateSound(position, audio.AudioStrength, m_Unit);
            }

            global::CSingleton<CAudioManager>.Instance.PlaySound(audio.RandomClip, position, soundType, 1f, string.Empty, false);
        }

        public void PlayRandomSound(AudioReference audio, ESoundType soundType)
        {
            PlayRandomSound(m_Transform.position, audio, soundType);
        }

        public virtual void PlayStepSound()
        {
            AudioReference voxelClip = GetVoxelClip();

            if (voxelClip.IsValid)
            {
                // Controlled units use the player step type; others keep the clip's type if it is
                // a creature step type, and any other type plays as CreatureSound.
                ESoundType soundType = ESoundType.CreatureSound;
                if (m_Unit.IsControlled)
                {
                    soundType = ESoundType.StepSoundsPlayer;
                }
                else if (voxelClip.SoundType == ESoundType.StepSoundCreatureLoud
                    || voxelClip.SoundType == ESoundType.StepSoundCreatureQuiet
                    || voxelClip.SoundType == ESoundType.StepSoundCreature)
                {
                    soundType = voxelClip.SoundType;
                }

                PlayRandomSoundFixedType(voxelClip, soundType);
            }
        }

        public override void OnModelAttached(Unit unit)
        {
            base.OnModelAttached(unit);
            m_Unit.OnDamageTaken += OnDamageTaken;
        }

        public override void OnModelDetached(Unit entity)
        {
            // Unlike attach, this does not call the base method, so m_Unit stays set.
            m_Unit.OnDamageTaken -= OnDamageTaken;
        }

        protected AudioReference GetVoxelClip()
        {
            AudioReference result = new AudioReference();
            result._strength = AudioReference.AudioStrenghtType.Normal;

            Voxel waterVoxel;
            Voxel topVoxel = GetVoxel(m_Unit.World.Engine, out waterVoxel, transform.position);

            // Water above the ground voxel replaces it, so wading picks water step sounds.
            if (waterVoxel != null && waterVoxel.ID.Equals(m_WaterAssedID))
            {
                topVoxel = waterVoxel;
            }

            if (topVoxel != null)
            {
                // TryGetValue overwrites result even on a miss.
                m_UnitPrototype.StepSounds.TryGetValue(topVoxel, out result);

                if (!result.IsValid)
                {
                    Debug.LogWarning("Stepsounds not set for voxel " + topVoxel.Name + " unit " + name);
                }
            }

            // Also covers a position with no block, where topVoxel is null.
            if (!result.IsValid)
            {
                result = m_UnitPrototype.DefaultStepSound;
            }

            return result;
        }

        #endregion
    }
}
