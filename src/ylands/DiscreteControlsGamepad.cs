/*
 * Derives discrete movement events from the continuous left-stick vector, which the gamepad
 * controller sets through PrimaryAxisValues before calling InitFrame once per frame. InitFrame
 * records the current and previous forward/back states and fires a one-frame break after back is
 * held for 0.2 s. It also fires one-frame forward and back pushes when the stick crosses ±0.9. The
 * query methods then return those flags or test the stick's sign.
 */
using UnityEngine;

namespace ylands
{
    public class DiscreteControlsGamepad : IDiscreteControls
    {
        private bool _nowFrameBack;
        private bool _lastFrameBack;
        private bool _nowFrameForward;
        private bool _lastFrameForward;

        private bool _backDown;
        private bool _backUp;

        private bool _forwardDown;
        private bool _forwardUp;
        private bool _break;

        private PassiveTimer _breakTimer;

        /// <summary>
        /// Set from outside before InitFrame each frame, since every query reads it.
        /// </summary>
        public Vector3 PrimaryAxisValues
        {
            private get;
            set;
        }

        public DiscreteControlsGamepad()
        {
            _breakTimer = new PassiveTimer();
            _forwardUp = true;
            _forwardDown = true;
        }

        public bool MoveLeft(FrameInput input)
        {
            return PrimaryAxisValues.x < 0;
        }

        public bool MoveRight(FrameInput input)
        {
            return this.PrimaryAxisValues.x > 0;
        }

        public bool MoveForward(FrameInput input)
        {
            return this.PrimaryAxisValues.y > 0;
        }

        /// <summary>
        /// True only on the frame y goes from above 0 to 0 or below.
        /// </summary>
        public bool MoveForwardEnd(FrameInput input)
        {
            return !_nowFrameForward && _lastFrameForward;
        }

        public bool MoveBack(FrameInput input)
        {
            return this.PrimaryAxisValues.y < 0;
        }

        public bool MoveBackEnd(FrameInput input)
        {
            return !_nowFrameBack && _lastFrameBack;
        }

        public void InitFrame(FrameInput input)
        {
            _lastFrameBack = _nowFrameBack;
            _nowFrameBack = this.MoveBack(input);

            _lastFrameForward = _nowFrameForward;
            _nowFrameForward = this.MoveForward(input);

            // The timer starts only on the frame back first engages; it keeps running while back
            // is held and is stopped once back is released.
            if (_nowFrameBack && !_lastFrameBack)
            {
                _breakTimer.Start(0.2f);
            }
            else if (!_nowFrameBack)
            {
                _breakTimer.Stop();
            }

            // _break lasts one frame: the expired timer is stopped and restarts only when back is
            // freshly engaged, so it fires once per hold.
            _break = false;
            if (_breakTimer.HasExpired())
            {
                _break = true;
                _breakTimer.Stop();
            }

            // The forward push rearms once y falls below 0.9, then fires for a single frame when y
            // reaches 0.9: y values 0.95, 0.95, 0.5, 0.95 give true, false, false, true.
            if (!_forwardUp && (PrimaryAxisValues.y < 0.9f))
            {
                _forwardUp = true;
            }

            if (_forwardUp && (PrimaryAxisValues.y >= 0.9f))
            {
                _forwardDown = true;
                _forwardUp = false;
            }
            else
            {
                _forwardDown = false;
            }

            // _backUp starts false, so a stick already at -0.95 on the first frames fires no back
            // push until it returns above -0.9.
            if (!_backUp && (PrimaryAxisValues.y > -0.9f))
            {
                _backUp = true;
            }

            if (_backUp && (PrimaryAxisValues.y <= -0.9f))
            {
                _backDown = true;
                _backUp = false;
            }
            else
            {
                _backDown = false;
            }
        }

        /// <summary>
        /// A single forward push speeds the mount up.
        /// </summary>
        public bool MoveMountFaster(FrameInput input, MountModule mount, bool autorun)
        {
            return MoveForwardDown(input);
        }

        public bool MoveMountSlower(FrameInput input, MountModule mount, bool autorun)
        {
            return MoveBackDown(input);
        }

        public bool BreakMount(FrameInput input)
        {
            // Breaks after the 0.2 s back hold, or at once on every frame where y is below -0.8.
            return _break || (PrimaryAxisValues.y < -0.8f);
        }


        public bool MoveForwardDown(FrameInput input)
        {
            return _forwardDown;
        }

        public bool MoveBackDown(FrameInput input)
        {
            return _backDown;
        }
    }
}
