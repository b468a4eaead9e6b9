/*
 * Animates a catapult's arm on its GameObject and turns the end of the swing into a network
 * command. StartStretching, StopStretching and Shoot switch a three-state machine that Update
 * advances each frame. DRAW slowly pulls the spoon back while filling the strength bar from the
 * draw's elapsed time. SHOOTING swings the spoon forward until it nears the final pose, then sends
 * CmdCatapultShot and clears the draw start. Catapult must be set before Update runs.
 */
using ylands.gui;
using UdpKit;
using UnityEngine;

namespace ylands
{
    public class CatapultHandler : MonoBehaviour
    {
        public Catapult Catapult;

        /// <summary>
        /// Tolerance in degrees within which the spoon counts as having reached its target pose, in
        /// either state.
        /// </summary>
        public float MinAngle = 10;
        public float ROTATIONFACTOR = 0.5f;


        private AudioSource _drawingAudioSource;
        private AudioSource _shootingAudioSource;

        private Vector3 FINAL_ROTATION = new Vector3(0, 90, 0);
        private Vector3 ORIG_ROTATION = new Vector3(0, 90, -90);
        private Vector3 STONE_MIN_LEVEL = new Vector3(0, -2.1f, 0);
        private Vector3 STONE_MAX_LEVEL = Vector3.zero;

        private CatapultState _state;

        private Transform _jointSpoon;
        private Transform _jointStone;
        private Transform _jointRotation;

        private void Awake()
        {
            _jointSpoon = transform.Find("Root/Joint_Tower/Joint_Spoon");
            _jointStone = transform.Find("Root/Joint_Tower/Joint_Stone_1/Joint_Stone_2");
            _jointRotation = transform.Find("Root/Joint_Tower/Joint_Rot");

            // Any Animator is switched off, and the joints are posed directly in Update.
            var casanimator = transform.GetComponent<Animator>();
            if (casanimator != null)
                casanimator.enabled = false;
        }

        void ReleaseBucket()
        {
            if (Catapult != null)
            {
                CmdCatapultShot.Fire(Catapult);
                // Resetting to -1 ends PreparingRanged, which lets the controller leave the
                // machine again.
                Catapult.RangedPrepareStart = -1;
            }
        }

        public void StartStretching()
        {
            _state = CatapultState.DRAW;
            _drawingAudioSource = CAudioManager.PlayClipAtPoint(Base.Assets.AssetManager.Instance.Load<AudioClip>("Audio/SFX/Weapons/CatapultDrawn"), Catapult.Entity.Position, 1f, true);
        }

        public void StopStretching()
        {
            _state = CatapultState.IDLE;
            if (_drawingAudioSource != null)
            {
                _drawingAudioSource.Stop();
            }
        }

        public void Shoot()
        {
            _state = CatapultState.SHOOTING;
            CSingleton<YGUICanvas>.Instance.SetMachineStrengthBarAmount(0);
        }

        private void OnApplicationFocus(bool paused)
        {
            // Unity passes false when the application loses focus, so an unfinished draw is
            // released rather than left held.
            if (!paused && Catapult.PreparingRanged())
            {
                CmdCatapultRelease.Fire(Catapult);
            }
        }

        private void Update()
        {
            // Operating mode is dropped on each frame in which the controlled catapult is found in
            // water.
            if (Catapult.IsControlled && Catapult.IsInWater() && g.MachineOperatingMode.IsActive)
            {
                g.MachineOperatingMode.Disable();
            }

            if (_state == CatapultState.DRAW)
            {
                // A factor of deltaTime * 0.05 makes the pull-back very slow: at 60 fps each frame
                // covers under 0.1% of the remaining way.
                _jointSpoon.localEulerAngles = Vector3.Lerp(_jointSpoon.localEulerAngles, ORIG_ROTATION, Time.deltaTime * 0.05f);
                _jointStone.localPosition = Vector3.Lerp(_jointStone.localPosition, STONE_MAX_LEVEL, Time.deltaTime * 0.05f);
                _jointRotation.rotation = Quaternion.Euler(_jointRotation.eulerAngles - Vector3.forward);

                float ANGLE_DISTANCE = Quaternion.Angle(_jointSpoon.localRotation, Quaternion.Euler(ORIG_ROTATION));

                float timeDiff = YTime.Real - Catapult.RangedPrepareStart;

                // Elapsed real time divided by 3.5 at the default MAX_STRENGTH, so 1.75 s gives
                // 0.5.
                float fillAmount = timeDiff / (ylands.Catapult.MAX_STRENGTH - 1.5f);

                CSingleton<YGUICanvas>.Instance.SetMachineStrengthBarAmount(fillAmount);

                // Within MinAngle of the pulled-back pose, the state returns to IDLE and the draw
                // sound stops. The strength bar keeps its last value.
                if (ANGLE_DISTANCE <= MinAngle)
                {
                    StopStretching();
                }
            }
            else if (_state == CatapultState.SHOOTING)
            {
                if (_shootingAudioSource == null)
                {
                    _shootingAudioSource = CAudioManager.PlayClipAtPoint(Base.Assets.AssetManager.Instance.Load<AudioClip>("Audio/SFX/Weapons/CatapultFire"), Catapult.Entity.Position, 1f, true);
                }

                // A factor of deltaTime * 10 makes the swing fast, about a sixth of the remaining
                // way per frame at 60 fps.
                _jointSpoon.localRotation = Quaternion.Slerp(_jointSpoon.localRotation, Quaternion.Euler(FINAL_ROTATION), Time.deltaTime * 10);
                _jointStone.localPosition = Vector3.Lerp(_jointStone.localPosition, STONE_MIN_LEVEL, Time.deltaTime * 10);
                _jointRotation.rotation = Quaternion.Euler(_jointRotation.eulerAngles + Vector3.forward * 2);

                if (Quaternion.Angle(_jointSpoon.localRotation, Quaternion.Euler(FINAL_ROTATION)) <= MinAngle)
                {
                    // The shot is sent and then StopStretching moves the state out of SHOOTING, so
                    // later frames do not send it again.
                    ReleaseBucket();
                    StopStretching();

                    _jointRotation.localRotation = _jointRotation.localRotation;
                }
            }
        }

        private enum CatapultState
        {
            IDLE,
            DRAW,
            SHOOTING
        }
    }
}
