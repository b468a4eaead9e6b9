/*
 * Drives a helmet flashlight. Equipping adds 1 to the player's LIGHT_GLOW transient attribute and
 * sets the animator's FLASHLIGHT_STATE to 1, and unequipping undoes both. The spotlight starts
 * off. LateUpdate waits for a short timer, switches the spotlight on while sun intensity is below
 * 0.5, rechecks every 2 s and turns the flashlight mount to follow the player's aim.
 */
using UnityEngine;

namespace ylands {
    public class HelmetWithFlashlightEquipAspect : EntityScriptEquipAspect {
        public Transform _flashlightParent;
        public Light _spotlight;
        public Light _pointLight;
        private PassiveTimer _timer;

        /// <summary>
        /// Sets the player only if none is set yet, then starts a 0.1 s timer so LateUpdate runs
        /// its first light check almost at once.
        /// </summary>
        public void InitFPS(Player player) {
            if (_player == null) {
                _player = player;
                _timer = new PassiveTimer();
                _timer.Start(0.1f);
            }
        }

        protected override void OnEquippedImpl() {
            // The +1 here is paired with the -1 in OnUnequippedImpl, so each equip must be matched
            // by an unequip.
            _player._ModTransientAttribute(PlayerAttribute.LIGHT_GLOW, 1.0f);
            _player.Script.Animations.SetFloatParam(AnimatorNameHash.FLASHLIGHT_STATE, 1.0f);
            EnableLight(false);
            _timer = new PassiveTimer();
            _timer.Start(0.1f);
        }

        protected override void OnUnequippedImpl() {
            _player._ModTransientAttribute(PlayerAttribute.LIGHT_GLOW, -1.0f);
            _player.Script.Animations.SetFloatParam(AnimatorNameHash.FLASHLIGHT_STATE, 0.0f);
            EnableLight(false);
        }

        private void EnableLight(bool enable) {
            _spotlight.enabled = enable;
        }

        public void LateUpdate() {
            if (_player == null) {
                return;
            }

            // The sun check runs once the timer expires and then re-arms it for 2 s, so the light
            // state changes at most every 2 s.
            if (_timer.HasExpired()) {
                float sunLight = CSingleton<CGameTimeManager>.Instance.SunLightIntensity;
                EnableLight(sunLight < 0.5f);
                _timer.Start(2.0f);
            }

            // Pitch comes from the aim and yaw and roll from the body, so the beam tilts with the
            // view.
            _flashlightParent.eulerAngles = new Vector3(_player.AimPitch_X, _player.EulerAngles.y, _player.EulerAngles.z);
        }

        public override void Enable(bool enable) {
            EnableLight(enable);
        }
    }
}
