/*
 * Animates a propeller pack from its owner's flight state. A propeller speed value ramps up while
 * the owner flies and down otherwise, capped at 0.8. Each Update copies it to the animator speed
 * and then adjusts the audio and particles from it. Awake leaves the component disabled, and
 * OnActivate sets the owner, resets the speed and enables it, so Update runs only after
 * activation.
 */
using UnityEngine;

namespace ylands {
    class PropellerPackController : VisualSlotContentScript {
        public Animator PropellerAnimator;

        public ParticleSystem AirParticle;
        public ParticleSystem LeftSmoke;
        public ParticleSystem RightSmoke;

        private AudioSource _propellerAudioSource;
        
        /// <summary>
        /// A single curve is kept and its constantMax is rewritten, so SetEmissionRate creates no
        /// new curve on each call.
        /// </summary>
        ParticleSystem.MinMaxCurve _emissionRate;
        
        private float _propellerSpeed;
        private const float MAX_PROPELLER_SPEED = 0.8f;
        /// <summary>
        /// The time for speed to climb from 0 to 1. With the 0.8 cap, reaching full speed from rest
        /// takes 0.8 × 0.7 = 0.56 s, and spinning down takes the same time.
        /// </summary>
        private const float WINDUP_TIME = 0.7f;

        private Player _owner;

        private void Awake() {
            _propellerAudioSource = GetComponent<AudioSource>();
            _propellerSpeed = 0.0f;
            PropellerAnimator.speed = 0.0f;
            // Keeps Update from running until OnActivate has supplied an owner.
            enabled = false;

            _emissionRate = new ParticleSystem.MinMaxCurve();
        }

        public override void OnActivate(Item self, Player owner) {
            _owner = owner;
            _propellerSpeed = 0.0f;
            PropellerAnimator.speed = 0.0f;
            enabled = true;
        }
        

        private void Update() {
            if (_owner != null) {
                // Each frame adds deltaTime / 0.7 while flying. At 60 fps, dt ≈ 0.0167 gives a
                // step of about 0.024, clamped to 0.8. Otherwise the same step is subtracted and
                // the result is clamped at 0.
                if(_owner.IsFlying)
                    _propellerSpeed = Mathf.Min(_propellerSpeed + Time.deltaTime / WINDUP_TIME, MAX_PROPELLER_SPEED);
                else
                    _propellerSpeed = Mathf.Max(_propellerSpeed - Time.deltaTime / WINDUP_TIME, 0.0f);
            } else {
                // Without an owner the propeller stops at once instead of winding down.
                _propellerSpeed = 0.0f;
            }

            PropellerAnimator.speed = _propellerSpeed;

            AdjustSoundEffect();
            AdjustParticles();            
        }

        /// <summary>
        /// The rate is scaled by the current speed, so a rate of 20 at speed 0.4 emits 8 per
        /// second. The emission module struct is assigned back to take effect.
        /// </summary>
        private void SetEmissionRate(ParticleSystem ps, float rate) {
            var emission = ps.emission;
            _emissionRate.constantMax = rate * _propellerSpeed;
            emission.rateOverTime = _emissionRate;
        }

        private void AdjustParticles() {
            // Particles play while the propeller has any speed and stop once it reaches zero. The
            // two checks are mutually exclusive, so only one branch runs.
            if (_propellerSpeed > 0) {

                CTools.PlayIfStopped(AirParticle);
                CTools.PlayIfStopped(LeftSmoke);
                CTools.PlayIfStopped(RightSmoke);
            }            

            if (_propellerSpeed <= 0) {
                CTools.StopIfPlaying(AirParticle);
                CTools.StopIfPlaying(LeftSmoke);
                CTools.StopIfPlaying(RightSmoke);
            }
        }

        private void AdjustSoundEffect() {
            // The output group is reassigned whenever it differs from the master mixer's SFX
            // group, before any playback decision.
            EnsureProperSndGroup();

            if (_propellerSpeed > 0.0f && !_propellerAudioSource.isPlaying) {
                EnsureProperSndGroup();
                _propellerAudioSource.Play();
            }
            else if (_propellerSpeed <= 0.0f && _propellerAudioSource.isPlaying) {
                _propellerAudioSource.Stop();
            }
            // Pitch rises linearly from 0.75 at rest to 0.75 + 0.8 × 0.55 = 1.19 at full speed.
            if(_propellerAudioSource.isPlaying)
                _propellerAudioSource.pitch = 0.75f + _propellerSpeed * 0.55f;
        }

        private void EnsureProperSndGroup() {
            // If no CMasterMixer instance exists, the source keeps whatever group it has.
            if (CSingleton<CMasterMixer>.Instance != null && _propellerAudioSource.outputAudioMixerGroup != CSingleton<CMasterMixer>.Instance.GroupSFX) {
                _propellerAudioSource.outputAudioMixerGroup = CSingleton<CMasterMixer>.Instance.GroupSFX;
            }
        }
    }
}
