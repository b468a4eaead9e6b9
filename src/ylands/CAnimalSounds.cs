/*
 * Plays an animal's ambient sounds based on its current AI state. Attaching subscribes to the
 * animal's AI-state event to track the state and, if the prototype maps states to sounds, starts a
 * loop that plays the current state's sound every 5 to 15 seconds. Detaching unsubscribes and
 * stops all coroutines.
 */
using System.Collections;
using UnityEngine;

namespace ylands
{
    public class CAnimalSounds : CUnitSounds
    {
        private const float IDLE_SOUND_SFX_MIN = 5.0f;
        private const float IDLE_SOUND_SFX_MAX = 15.0f;

        /// <summary>
        /// Holds the enum's default value until the first state change arrives.
        /// </summary>
        private YFSM.States m_currentAIState;

        public override void OnModelAttached(Unit entity)
        {
            base.OnModelAttached(entity);

            Animal a = entity as Animal;
            a.OnAIStateChanged += OnAIStateChanged;

            if (Prototype.AiStateSounds != null)
            {
                StartCoroutine(AIStateSounds());
            }
        }

        public override void OnModelDetached(Unit entity)
        {
            base.OnModelDetached(entity);

            Animal a = entity as Animal;
            a.OnAIStateChanged -= OnAIStateChanged;
            StopAllCoroutines();
        }

        private AnimalPrototype Prototype
        {
            get { return m_UnitPrototype as AnimalPrototype; }
        }

        private IEnumerator AIStateSounds()
        {
            while (true)
            {
                // While game time is paused, the loop rechecks once a second without playing.
                while (g.GameState.World.Time.PauseGameTime)
                {
                    yield return YieldersUtil.WaitForSeconds(1.0f);
                }

                AudioReference sound;
                // A state with no mapped sound stays silent for that cycle.
                if (Prototype.AiStateSounds.TryGetValue(m_currentAIState, out sound))
                {
                    PlayRandomSound(sound, CMasterMixer.GetSoundTypeForWeight(sound.SoundType, m_UnitPrototype.Weight));
                }

                yield return YieldersUtil.WaitForSeconds(Random.Range(IDLE_SOUND_SFX_MIN, IDLE_SOUND_SFX_MAX));
            }
        }

        private void OnAIStateChanged(YFSM.States oldState, YFSM.States currentState)
        {
            m_currentAIState = currentState;
        }
    }
}
