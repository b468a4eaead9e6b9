/*
 * Base sink for CInputFocus: it shows the cursor only when the game mode manager forces it. It
 * turns the terraforming gizmos off when it loses focus and back on when it regains it. It hands
 * each frame's input to the active controller's default mode.
 */
using UnityEngine;
namespace ylands {
    public class DefaultModeInputSink : InputSink {
        public DefaultModeInputSink() { }

        bool InputSink.HasCursor {
            get { return CGameModeManager.Instance != null && CGameModeManager.Instance.IsCursorForced(); }
        }

        void InputSink.OnFocusChange(InputSinkFocusChange isfc) {
            // The gizmo flag is only touched once a player with a script exists.
            if(g.Player != null && g.Player.Script) {
                if(isfc == InputSinkFocusChange.LOST) {
                    CSingleton<UiTerraformingGizmosDisplay>.Instance.DisabledByGUI = true;
                } else {
                    CSingleton<UiTerraformingGizmosDisplay>.Instance.DisabledByGUI = false;
                }
            }
        }

        /// <summary>
        /// Returns true only after input has been handed to the controller; without a camera
        /// manager or active camera it returns false.
        /// </summary>
        bool InputSink.ProcessInput(FrameInput input) {
            if(!CSingleton<CCameraManager>.Instance)
                return false;

            CCameraManager.ECameraType activeCamType = CSingleton<CCameraManager>.Instance.activeCameraType;
            if(activeCamType == CCameraManager.ECameraType.None)
                return false;
            CSingleton<CControls>.Instance.ActiveController.DefaultMode(input);
            return true;
        }
    }
}
