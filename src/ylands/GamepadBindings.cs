/*
 * The gamepad binding set has three parts. It builds per-action preference keys. It accepts only
 * codes at or above JoystickButton0. It builds its default bindings once and caches them in a
 * static array. GamepadTriggerState turns the analog triggers and the d-pad axis into booleans. A
 * persistent hidden GameObject runs a coroutine that records each value into Last at the end of
 * every frame. Get therefore gives the current state and GetLast the previous frame's state.
 */
using UnityEngine;

namespace ylands {
    public class GamepadBindings : BindingsBase {
        public static readonly GamepadBindings Instance = new GamepadBindings();

        private static Keybind[] _defaults = null;

        private GamepadBindings() { }
        protected override void GetBindingPreferenceKey(ActionTrigger action, out string primary, out string secondary) {
            // Example: JUMP yields "ylands.binding.gamepad.JUMP.primary" and
            // "ylands.binding.gamepad.JUMP.secondary".
            var strCfg = "ylands.binding.gamepad." + System.Enum.GetName(typeof(ActionTrigger), action);
            primary = strCfg + ".primary";
            secondary = strCfg + ".secondary";
        }
      
        public override bool IsValidBindingCode(ActionTrigger t, AbstractKeyCode code) {
            // Unity's keyboard and mouse KeyCodes lie below JoystickButton0, so this comparison
            // rejects them.
            return code.AsCode() >= (int)KeyCode.JoystickButton0;
        }

        protected override Keybind[] Defaults {
            get {
                // The first read builds the defaults; later reads return the same cached array.
                if(_defaults != null)
                    return _defaults;

                var bindings = GetDefaults();
                _defaults = bindings;
                return bindings;
            }
        }

        static Keybind[] GetDefaults() {
            // Sized to ActionTrigger._COUNT so that it can be indexed by (int)ActionTrigger, like
            // FrameInput._bindings.
            var bindings = new Keybind[(int)ActionTrigger._COUNT];

            // Some buttons serve several actions. For example, DpadRight alone is
            // NEXT_HOTBAR_ITEM, while DpadRight with the LeftTrigger modifier is BUILDING_ROTATE_Y
            // and also TERRAMORPH_VOXEL_CHANGE_NEXT. JUMP and FLYMODE_ELEVATION_INCREASE both use
            // A.
            new BindingBuilder()
            .Set(ActionTrigger.SECONDARY_ACTION, GetGamepadKeyCode(GamepadInput.GamePad.Button.RightShoulder), KeyCode.None)
            .Set(ActionTrigger.PRIMARY_ACTION, new AbstractKeyCode(GamepadTrigger.RightTrigger))
            .Set(ActionTrigger.TOGGLE_INVENTORY, GetGamepadKeyCode(GamepadInput.GamePad.Button.Y), KeyCode.None)
            .Set(ActionTrigger.JUMP, GetGamepadKeyCode(GamepadInput.GamePad.Button.A), KeyCode.None, "XBOXA")
            .Set(ActionTrigger.FLYMODE_ELEVATION_INCREASE, GetGamepadKeyCode(GamepadInput.GamePad.Button.A), KeyCode.None, "XBOXA")
            .Set(ActionTrigger.FLYMODE_ELEVATION_DECREASE, GetGamepadKeyCode(GamepadInput.GamePad.Button.B), KeyCode.None, "XBOXB")
            .Set(ActionTrigger.SWITCH_CAMERA, GetGamepadKeyCode(GamepadInput.GamePad.Button.LeftStick), KeyCode.None)
            .Set(ActionTrigger.PREV_HOTBAR_ITEM, new AbstractKeyCode(GamepadTrigger.DpadLeft))
            .Set(ActionTrigger.NEXT_HOTBAR_ITEM, new AbstractKeyCode(GamepadTrigger.DpadRight))
            .Set(ActionTrigger.ABSTRACT_CLOSE, GetGamepadKeyCode(GamepadInput.GamePad.Button.Back), GetGamepadKeyCode(GamepadInput.GamePad.Button.B))
            .Set(ActionTrigger.MAIN_MENU, GetGamepadKeyCode(GamepadInput.GamePad.Button.Back), KeyCode.None)
            .Set(ActionTrigger.TOGGLE_PLACING_MODE, new AbstractKeyCode(GamepadTrigger.DpadDown))
            .Set(ActionTrigger.BUILDING_ROTATE_Y, new AbstractKeyCode(GamepadTrigger.DpadRight), KeybindKeyModifier.LeftTrigger)
            .Set(ActionTrigger.BUILDING_INCREASE_HEIGHT, new AbstractKeyCode(GamepadTrigger.DpadUp), KeybindKeyModifier.LeftTrigger)
            .Set(ActionTrigger.BUILDING_DECREASE_HEIGHT, new AbstractKeyCode(GamepadTrigger.DpadDown), KeybindKeyModifier.LeftTrigger)
            .Set(ActionTrigger.TOGGLE_AUTORUN, GetGamepadKeyCode(GamepadInput.GamePad.Button.RightStick), KeyCode.None)
            .Set(ActionTrigger.DISMOUNT, GetGamepadKeyCode(GamepadInput.GamePad.Button.LeftShoulder), KeyCode.None)
            .Set(ActionTrigger.BUILDING_MOUSE_ROTATION, new AbstractKeyCode(GamepadTrigger.DpadLeft), KeybindKeyModifier.LeftTrigger)
            .Set(ActionTrigger.RELOAD, GetGamepadKeyCode(GamepadInput.GamePad.Button.A), KeybindKeyModifier.LeftTrigger)
            .Set(ActionTrigger.TERRAMORPH_SHAPE_ENLARGE, new AbstractKeyCode(GamepadTrigger.DpadUp), KeybindKeyModifier.LeftTrigger)
            .Set(ActionTrigger.TERRAMORPH_SHAPE_SHRINK, new AbstractKeyCode(GamepadTrigger.DpadDown), KeybindKeyModifier.LeftTrigger)
            .Set(ActionTrigger.TERRAMORPH_VOXEL_CHANGE_NEXT, new AbstractKeyCode(GamepadTrigger.DpadRight), KeybindKeyModifier.LeftTrigger)
            .Set(ActionTrigger.TERRAMORPH_VOXEL_CHANGE_PREVIOUS, new AbstractKeyCode(GamepadTrigger.DpadLeft), KeybindKeyModifier.LeftTrigger)
            .Set(ActionTrigger.TERRAMORPH_SHAPE_CHANGE, GetGamepadKeyCode(GamepadInput.GamePad.Button.X), KeybindKeyModifier.LeftTrigger)
            .Set(ActionTrigger.ITEM_ACTION_MODE_CHANGE, GetGamepadKeyCode(GamepadInput.GamePad.Button.Y), KeybindKeyModifier.LeftTrigger)
            
            .FillArray(bindings);
            
            return bindings;
        }
    }

    /// <summary>
    /// See GamepadInput.GamePad.GetTrigger. Last held state is recorded at the end of each frame,
    /// see GamepadTriggerState.Initialize and GamepadTriggerState.StoreTriggerStatesCoro
    /// </summary>
    public sealed class GamepadTriggerState {
        /// <summary>
        /// One slot per GamepadTrigger value from 0 to 5. Each is written by the coroutine through
        /// Get.
        /// </summary>
        public static bool[] Last = new bool[6];
        private GamepadTriggerState() { }

        public static bool GetLast(GamepadTrigger trigger) {
            return Last[(int)trigger];
        }

        public static bool Get(GamepadTrigger trigger) {
            // Example: a trigger reading of 0.1 counts as released and 0.2 as held. The d-pad
            // below uses 0.5 instead, so a y of 0.7 means DpadUp.
            const float triggerDeadZone = 0.15f;

            // Values below 2 are cast directly to GamePad.Trigger, so those GamepadTrigger values
            // must match that enum.
            if((int)trigger < 2) {
                return triggerDeadZone <= GamepadInput.GamePad.GetTrigger((GamepadInput.GamePad.Trigger)trigger, GamepadInput.GamePad.Index.Any);
            } else {
                var rawAxis = GamepadInput.GamePad.GetAxis(GamepadInput.GamePad.Axis.Dpad);
                bool bState = false;
                switch(trigger) {
                    case GamepadTrigger.DpadUp: bState = rawAxis.y >= 0.5f; break;
                    case GamepadTrigger.DpadDown: bState = rawAxis.y <= -0.5f; break;
                    case GamepadTrigger.DpadLeft: bState = rawAxis.x <= -0.5f; break;
                    case GamepadTrigger.DpadRight: bState = rawAxis.x >= 0.5f; break;
                    default: bState = false; break;
                }

                return bState;
            }
        }

        /// <summary>
        /// An empty component, since a static class cannot start a coroutine itself.
        /// </summary>
        class GamepadTriggerStateHost : MonoBehaviour { }

        static System.Collections.IEnumerator StoreTriggerStatesCoro() {
            while(true) {
                // Sampling at the end of the frame means that during the next frame Last holds the
                // previous frame's state.
                yield return YieldersUtil.EndOfFrame;
                for(int i = 0; i < Last.Length; i++) {
                    Last[i] = Get((GamepadTrigger)i);
                }
            }
        }
        [OrderedRuntimeInitializeOnLoadMethod]
        static void Initialize() {
            var go = new GameObject("GamepadTriggerStateTracker");
            var host = go.AddComponent<GamepadTriggerStateHost>();

            host.StartCoroutine(StoreTriggerStatesCoro());

            // Keeps the tracker object, and so the coroutine, alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(go);
        }
    }
}
