/*
 * A pooled, reference-counted snapshot of one frame's input: time and frame count, one Keybind per
 * action copied from the polled controller, the state of every KeyCode, axes, mouse and typed
 * text. A frame is filled by CaptureTimeAndFrameCount and then CaptureKeysAndAxes, or blanked by
 * SetInterruptFrame. HasEvents becomes true when any key goes up or down, when a binding's events
 * differ from the previous bindings, or when there is wheel movement or text. The Evt queries
 * report only while FirstTime is set. Release clears the object and returns it to the pool once
 * its count reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace ylands {
    /// <summary>
    /// Held this frame, pressed this frame and released this frame, from Input.GetKey, GetKeyDown
    /// and GetKeyUp.
    /// </summary>
    public struct KeyState {
        public readonly bool bState;
        public readonly bool bDown;
        public readonly bool bUp;
        public KeyState(bool bState, bool bDown, bool bUp) {
            this.bState = bState;
            this.bDown = bDown;
            this.bUp = bUp;
        }
    }
    public class FrameInput {
        public bool FirstTime;
        public float MouseWheel;
        public Vector3 MousePosition;

        /// <summary>
        /// Acquire does not increment this count. A Release with no AddRef takes it to -1, which
        /// still returns the object to the pool.
        /// </summary>
        int _refcount = 0;
        /// <summary>
        /// Holds one entry per action, the same size as the default gamepad array; it is indexed by
        /// (int)ActionTrigger.
        /// </summary>
        public readonly Keybind[] _bindings = new Keybind[(int)ActionTrigger._COUNT];
        /// <summary>
        /// Keyed by (int)KeyCode. Keys never captured read back as an all-false KeyState through
        /// the KeyCode indexer.
        /// </summary>
        public readonly Dictionary<int, KeyState> _key2State = new Dictionary<int, KeyState>();

        public FrameInput() {
            this.Clear();
        }

        public int Frame { get; private set; }

        public float Time { get; private set; }
        public float WaveSimTime { get; private set; }
        public float TimeDelta { get; set; }
        public float FixedDeltaFactor { get; private set; }

        public float PrimaryAxisMagnitude { get; private set; }
        public Vector3 SecondaryAxisValues { get; private set; }
        public Vector3 PrimaryAxisValues { get; private set; }

        public bool bAnyKeyDown { get; private set; }
        public bool bAnyKey { get; private set; }
        public string InputString { get; private set; }
        public bool HasEvents {
            get;
            private set;
        }

        public bool bForceInterrupt {
            get;
            private set;
        }

        public Keybind this[ActionTrigger action] {
            get { return _bindings[(int)action]; }
        }


        public void Clear() {
            MousePosition = default(Vector2);
            MouseWheel = 0.0f;
            FixedDeltaFactor = 0;
            ArrayUtility.Fill(_bindings, default(Keybind));
            this._key2State.Clear();
            this.bForceInterrupt = false;
            this.Frame = 0;
            this.Time = 0.0f;
            this.WaveSimTime = 0.0f;
            this.TimeDelta = 0.0f;
            this.PrimaryAxisMagnitude = 0.0f;
            this.SecondaryAxisValues = default(Vector3);
            this.bAnyKeyDown = false;
            this.bAnyKey = false;
            this.InputString = null;
            this.HasEvents = false;
            this._refcount = 0;
        }

        public KeyState this[KeyCode key] {
            get {
                KeyState kstate = default(KeyState);
                this._key2State.TryGetValue((int)key, out kstate);
                return kstate;
            }
        }

        public void CaptureTimeAndFrameCount() {
            this.Time = UnityEngine.Time.time;
            this.WaveSimTime = CSingleton<WaterSimulationTime>.Instance.CurrentTime;
            this.Frame = UnityEngine.Time.frameCount;
            this.TimeDelta = UnityEngine.Time.deltaTime;
            this.bForceInterrupt = false;
            // Example: fixedDeltaTime 0.02 and deltaTime 0.01 give 2. A deltaTime of 0 makes this
            // float division produce infinity rather than throw.
            this.FixedDeltaFactor = UnityEngine.Time.fixedDeltaTime / this.TimeDelta;
        }

        /// <summary>
        /// Blanks keys, bindings, axes and text, but sets HasEvents so consumers still process the
        /// frame. Time, mouse position and wheel are left as they are.
        /// </summary>
        public void SetInterruptFrame() {
            this.bAnyKeyDown = false;
            this.bAnyKey = false;
            this.InputString = string.Empty;
            this._key2State.Clear();
            for(int i = 0; i < _bindings.Length; i++)
                _bindings[i] = default(Keybind);
            bForceInterrupt = true;
            this.HasEvents = true;
            this.PrimaryAxisMagnitude = 0.0f;
            this.SecondaryAxisValues = default(Vector3);
        }

        public void CaptureKeysAndAxes(CController polledController, Keybind[] _lastBindings) {
            this.bAnyKeyDown = Input.anyKeyDown;
            this.bAnyKey = Input.anyKey;
            this.InputString = Input.inputString;
            // Copies only _bindings.Length entries, so the controller's Bindings array must hold
            // at least ActionTrigger._COUNT.
            Array.Copy(polledController.Bindings, _bindings, _bindings.Length);
            this.PrimaryAxisMagnitude = polledController.primaryAxisMagnitude;
            this.SecondaryAxisValues = polledController.secondaryAxisValues;
            this.PrimaryAxisValues = polledController.primaryAxisValues;
            
            // Polls every KeyCode on every capture. HasEvents is only ever ORed here and is reset
            // only by Clear.
            foreach(var key in EnumInfo<KeyCode>.Values) {
                bool bState = Input.GetKey(key);
                bool bDown = Input.GetKeyDown(key);
                bool bUp = Input.GetKeyUp(key);
                this._key2State[(int)key] = new KeyState(bState, bDown, bUp);
                this.HasEvents |= bUp | bDown;
            }

            // _lastBindings is indexed up to _bindings.Length, so it must hold at least
            // ActionTrigger._COUNT entries.
            if(_lastBindings != null) {
                for(int i = 0; i < _bindings.Length; i++) {
                    var bindingLast = _lastBindings[i];
                    var binding = _bindings[i];

                    if(bindingLast.Primary.Event != binding.Primary.Event
                    || bindingLast.Secondary.Event != binding.Secondary.Event) {
                        this.HasEvents = true;
                    }
                }
            }

            // The mouse is captured only for a keyboard controller. Otherwise MouseWheel and
            // MousePosition keep their earlier values until Clear.
            var ckm = polledController as CControllerKeyboard;
            if(ckm != null) {
                this.MouseWheel = ckm.ScrollWheel;
                this.MousePosition = Input.mousePosition;
            }

            this.HasEvents |= this.MouseWheel != 0.0f;
            this.HasEvents |= !string.IsNullOrEmpty(this.InputString);
        }

        /// <summary>
        /// Each Evt query returns false whenever FirstTime is false. GetState reports the held
        /// state regardless of FirstTime.
        /// </summary>
        public bool EvtDown(ActionTrigger action) { return this.FirstTime && _bindings[(int)action].Down; }
        public bool EvtTap(ActionTrigger action) { return this.FirstTime && _bindings[(int)action].Tap; }
        public bool EvtPress(ActionTrigger action) { return this.FirstTime && _bindings[(int)action].Press; }
        public bool EvtPressEnd(ActionTrigger action) { return this.FirstTime && _bindings[(int)action].TestEvent(ActionTriggerEvent.PRESS_END); }
        public bool EvtUp(ActionTrigger action) { return this.FirstTime && _bindings[(int)action].Up; }
        public bool GetState(ActionTrigger action) { return _bindings[(int)action].State; }
        public bool EvtDoubleTap(ActionTrigger action) { return this.FirstTime && _bindings[(int)action].TestEvent(ActionTriggerEvent.DOUBLE_TAP); }

        public static FrameInput Acquire() {
            return SimpleObjectPool<FrameInput>.Global.Acquire();
        }

        public void AddRef() {
            _refcount++;
        }
        public void Release() {
            _refcount--;
            // Example: after two AddRef calls, the first Release leaves the count at 1 and the
            // second returns the object to the pool.
            if(_refcount <= 0) { // < just in case...
                this.Clear();
                SimpleObjectPool<FrameInput>.Global.Release(this);
            }
        }
    }

}
