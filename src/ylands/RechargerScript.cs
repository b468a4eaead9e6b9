/*
 * Animates a charging station's cylinder and LCD. RechargerEnergyModule assigns the transforms,
 * the cooldown length and the flags. While ShowChargingProcess is set, Update moves the LCD from
 * LCDMaxPosition toward its recorded rest position over SecondTillRecharge seconds.
 * BackToLCDPostion runs a one-second coroutine that returns the LCD to rest, and Update leaves the
 * LCD alone during it. In the editor a gizmo draws the charger's range.
 */
using System.Collections;
using UnityEngine;

namespace ylands
{
    public class RechargerScript : MonoBehaviour
    {
        public RechargerEnergyModule RechargerEnergy;
        public Transform LCDDisplay
        {
            get
            {
                return _lcdDisplay;
            }
            set
            {
                _lcdDisplay = value;
                // The current position becomes the rest point that both LCD lerps end at.
                _lcdMinPosition = _lcdDisplay.transform.position;
            }
        }

        private Vector3 _lcdMinPosition;
        private Transform _lcdDisplay;

        public float SecondTillRecharge;
        public Transform CylinderToRotate;
        private bool _shouldRotate;
        private bool _showChargingProcess;
        public Vector3 LCDMaxPosition;


        private bool _MovingLCDToOriginalPosition = false;

        private PassiveTimer _lcdTimer = new PassiveTimer();

        private void OnDrawGizmos()
        {
            if (RechargerEnergy != null)
            {
                Gizmos.color = Color.white;
                Gizmos.DrawWireSphere(RechargerEnergy.Center, RechargerEnergy.Range);
            }
        }

        public bool ShouldRotateCylinder
        {
            get { return _shouldRotate; }
            set
            {
                _shouldRotate = value;
            }
        }

        public bool ShowChargingProcess
        {
            get { return _showChargingProcess; }
            set
            {
                _showChargingProcess = value;
                if (_showChargingProcess)
                {
                    // Each assignment of true restarts the LCD timer, even if the countdown is
                    // already showing.
                    _lcdTimer.Start(SecondTillRecharge);
                }
            }
        }

        public void BackToLCDPostion()
        {
            StartCoroutine(BackToOriginalPosition(1.0f));
        }

        IEnumerator BackToOriginalPosition(float duration)
        {
            // Waits one frame before it takes over the LCD.
            yield return null;
            _MovingLCDToOriginalPosition = true;

            float lerpStart = Time.time;
            float t = 0;
            while (t < 1.0f)
            {
                // CTools supplies the progress for the elapsed time over duration; the loop ends
                // once t reaches 1.
                t = CTools.GetSmoothLerpValue(duration, Time.time - lerpStart);
                LCDDisplay.transform.position = Vector3.Lerp(LCDMaxPosition, _lcdMinPosition, t);
                yield return null;
            }
            _MovingLCDToOriginalPosition = false;
        }
        private void Update()
        {
            if (CylinderToRotate != null && ShouldRotateCylinder)
            {
                // Turns 5 degrees per frame around the local X axis, so the speed depends on frame
                // rate; at 60 fps that is 300 degrees per second.
                CylinderToRotate.Rotate(Vector3.right * 5.0f);
            }
            if (_MovingLCDToOriginalPosition)
            {
                return;
            }
            if (LCDDisplay != null && ShowChargingProcess && _lcdTimer.IsRunning() && !_lcdTimer.HasExpired())
            {
                // With SecondTillRecharge 10 and 4 s elapsed, the LCD sits 40% of the way from
                // LCDMaxPosition to rest. It stops moving once the timer expires.
                LCDDisplay.transform.position = Vector3.Lerp(LCDMaxPosition, _lcdMinPosition, _lcdTimer.ElapsedTime() / SecondTillRecharge);
            }
        }
    }
}
