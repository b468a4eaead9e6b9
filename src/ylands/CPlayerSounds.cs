/*
 * Adds player-specific damage and step audio to the unit sounds. Damage builds up in two counters,
 * starvation in hungryDamage and other causes in totalDamage. Reaching 10 total resets that
 * counter, may play the local camera's hit particle and plays a drowning, freezing, overheating or
 * generic hurt sound. Reaching 2 hunger resets it and plays the hungry sound. Step sounds
 * alternate a quarter unit to each side of the player.
 */
using UnityEngine;

namespace ylands
{
    public class CPlayerSounds : CUnitSounds
    {
        private float totalDamage;
        private float hungryDamage;
        private bool m_LastStepPlayedLeft;
        private Player _player;

        public override void OnModelAttached(Unit unit)
        {
            // The base attach also subscribes CUnitSounds' own damage handler, so both handlers
            // react to each hit.
            base.OnModelAttached(unit);

            _player = unit as Player;

            m_Unit.OnDamageTaken += OnDamageTaken;
        }

        public override void OnModelDetached(Unit entity)
        {
            m_Unit.OnDamageTaken -= OnDamageTaken;

            _player = null;

            base.OnModelDetached(entity);
        }

        private void OnDamageTaken(DamageInstance damage)
        {
            // _START and WEAR_AND_TEAR are ignored entirely; unknown causes are logged but still
            // counted.
            switch (damage.Cause)
            {
                case DamageCause._START:
                case DamageCause.WEAR_AND_TEAR:
                    return;

                case DamageCause.HIT_BY_ACTOR:
                case DamageCause.HIT_BY_PROJECTILE:
                    break;

                case DamageCause.OVERHEATING:
                case DamageCause.FREEZING:
                case DamageCause.STARVING:
                case DamageCause.SUFFOCATION:
                case DamageCause.FALL:
                case DamageCause.EXPLOSION:
                case DamageCause.WRATH_OF_ADMIN:
                case DamageCause.SCRIPT:
                    break;

                default:
                    CDebug.UnhandledCase(damage.Cause);
                    break;
            }

            // Example: three starving ticks of 0.8 reach 2.4, which plays the hungry sound and
            // resets to 0, dropping the excess.
            if (damage.Cause == DamageCause.STARVING)
            {
                hungryDamage += damage.Damage;
            }
            else
            {
                totalDamage += damage.Damage;
            }

            // Checked on every counted hit, including starving ones that add nothing to
            // totalDamage.
            if (totalDamage >= 10)
            {
                totalDamage = 0;

                if (_player.IsLocal && (damage.Cause != DamageCause.HIT_BY_PROJECTILE && damage.Cause != DamageCause.HIT_BY_PROJECTILE))
                {
                    // Takes the first ParticleSystem found under the active camera.
                    ParticleSystem particleSystem = global::CSingleton<CCameraManager>.Instance.activeCamera.gameObject.GetComponentInChildren<ParticleSystem>();
                    if (particleSystem != null)
                    {
                        particleSystem.Play();
                    }
                }

                // Diving overrides the cause, and the return skips the hunger check for this hit,
                // so hunger can only trigger on a later one.
                if (_player.IsDiving)
                {
                    PlayRandomSound(m_UnitPrototype.OnDrowningDamageReceiveSound, m_UnitPrototype.OnDrowningDamageReceiveSound.SoundType);
                    return;
                }
                else
                {
                    switch (damage.Cause)
                    {
                        case DamageCause.FREEZING:
                            PlayRandomSound(m_UnitPrototype.OnFreezingDamageReceiveSound, m_UnitPrototype.OnFreezingDamageReceiveSound.SoundType);
                            break;
                        case DamageCause.OVERHEATING:
                            PlayRandomSound(m_UnitPrototype.OnOverheatingDamageReceiveSound, m_UnitPrototype.OnOverheatingDamageReceiveSound.SoundType);
                            break;
                        default:
                            PlayRandomSound(m_UnitPrototype.OnDamageReceiveSound, m_UnitPrototype.OnDamageReceiveSound.SoundType);
                            break;
                    }
                }
            }

            if (hungryDamage >= 2)
            {
                hungryDamage = 0;

                PlayRandomSound(m_UnitPrototype.HungrySound, m_UnitPrototype.HungrySound.SoundType);
            }
        }

        public override void PlayStepSound()
        {
            // The flag starts false, so the first step is offset +0.25 along the right axis and
            // the next -0.25.
            Vector3 offset = m_Transform.right * (m_LastStepPlayedLeft ? -0.25f : 0.25f);
            Vector3 position = m_Transform.position + offset;

            AudioReference voxelClip = GetVoxelClip();
            if (voxelClip.IsValid)
            {
                // PlayRandomSound applies the weight mapping again, so a non-controlled step's
                // type goes through GetSoundTypeForWeight twice.
                PlayRandomSound(position, voxelClip, m_Unit.IsControlled ? ESoundType.StepSoundsPlayer : CMasterMixer.GetSoundTypeForWeight(ESoundType.StepSoundCreature, m_UnitPrototype.Weight));
            }

            m_LastStepPlayedLeft = !m_LastStepPlayedLeft;
        }
    }
}
