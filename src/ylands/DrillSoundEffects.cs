/*
 * Plays the drill's start, running and end sounds and toggles its particles for the
 * tunnel-excavation action only. OnActStart plays the start clip, schedules the running loop right
 * after it and starts a timer. OnActInterrupeted fades the loop out, plays the end clip and stops
 * the particles. SetDrillingIntoTerrain tracks changes in terrain contact, setting the break flag
 * on the fade handle shared with the fade-out coroutine, and keeps a stop deadline that is cleared
 * once it has passed and the starting timer has expired.
 */
using UnityEngine;
using System;
using UnityEngine.Audio;

namespace ylands {
    public class DrillSoundEffects : VisualSlotContentScript {
        public AudioSource _startDrillAudioSource;
        public AudioSource _endDrillAudioSource;
        public AudioSource _runningInTheAirAudioSource;
        public ParticleSystem Particles;
        private bool _intoTerrain = false;
        private float _timeToStopTerrainDrillingSound = 0.0f;
        private UnstoppablePassiveTimer _startingTimer;
        /// <summary>
        /// One handle is reused for every fade-out started here; entering terrain sets its breakIt
        /// flag.
        /// </summary>
        private AudioUtil.BreakCurrentAudioEffect _breakDrillFadeOut;

        /// <summary>
        /// Both action callbacks compare the action prototype ID against this value and ignore any
        /// other action.
        /// </summary>
        private readonly AssetID ExcavateTunnelActionID = new AssetID(74);

        /// <summary>
        /// Start creates the timer and the fade handle; the other methods use them without null
        /// checks.
        /// </summary>
        private void Start() {
            _startingTimer = new UnstoppablePassiveTimer();
            _breakDrillFadeOut = new AudioUtil.BreakCurrentAudioEffect();
        }

        public void OnActStart(ActionExecution ae, float startingTime) {
            YAction a = ae.Action.Prototype;
            // Reacting only to iteration 0 keeps later iterations of a repeated action from
            // restarting the start clip.
            if (a.ID == ExcavateTunnelActionID && ae.CurrentIteration == 0) {
                _startDrillAudioSource.Play();                
                // The delay equals the start clip's length, so the loop begins as the start clip
                // ends; a 1.2 s clip starts the loop 1.2 s after Play.
                _runningInTheAirAudioSource.PlayDelayed(_startDrillAudioSource.clip.length);                
                _intoTerrain = false;
                _startingTimer.Start(startingTime);

                EnablePareticles(true);
            }
        }
                
        private void EnablePareticles(bool enable) {
            if (Particles == null) {
                return;
            }

            if (enable) {
                Particles.Play();
            }
            else {
                Particles.Stop();
            }
        }

        public void OnActInterrupeted(ActionExecution ae) {
            YAction a = ae.Action.Prototype;
            if (a.ID == ExcavateTunnelActionID) {            
                if (_runningInTheAirAudioSource.isPlaying) {
                    // The loop fades over 0.5 s only if it is already audible; the end clip plays
                    // either way.
                    StartCoroutine(AudioUtil.FadeOut(_runningInTheAirAudioSource, 0.5f, _breakDrillFadeOut));
                }
                _endDrillAudioSource.Play();

                EnablePareticles(false);
            }
        }

        internal void SetDrillingIntoTerrain(bool intoTerrain) {
            // State changes only on a transition, so repeated calls with the same value leave the
            // deadline alone.
            if (intoTerrain != _intoTerrain) {
                _intoTerrain = intoTerrain;
                if (intoTerrain) {
                    _timeToStopTerrainDrillingSound = 0.0f;

                    _breakDrillFadeOut.breakIt = true;
                }
                else {
                    // Leaving terrain sets a deadline 0.5 s ahead; for example, YTime.Real 10.0
                    // gives 10.5.
                    _timeToStopTerrainDrillingSound = YTime.Real + 0.5f;
                }
            }

            // A value of zero means no deadline is pending. It is cleared only after both the
            // deadline and the starting timer have passed.
            if (_timeToStopTerrainDrillingSound > 0.0f && YTime.Real > _timeToStopTerrainDrillingSound && _startingTimer.HasExpired()) {                
                _timeToStopTerrainDrillingSound = 0.0f;
            }
        }        
    }
}
