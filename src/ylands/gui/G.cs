/*
 * Extends ylands.g with shortcuts to GUI singletons, so code reaches both the game globals and the
 * interface through one class name; YCanvas and InteractionPanelGUI go through the YGUICanvas
 * instance.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ylands.gui
{
	public class g : ylands.g
	{
        public g()
        {
        }

        public static YGuiLookAndFeel LookAndFeel => YGUICanvas.Instance.LookAndFeel;

        public static YGUICharPanel CharPanel => YGUICanvas.Instance.CharPanel;

        public static YGUIHotbar YHotbar => YGUIHotbar.Instance;

		public static YGUIIngameMenu Menu => YGUIIngameMenu.Instance;

		public static YGUICanvas YCanvasGUI => YGUICanvas.Instance;

		public static Canvas YCanvas => YCanvasGUI.YCanvas;

		/// <summary>
		/// Does nothing when WithUi is false, as on a dedicated server.
		/// </summary>
		public static void ShowWarning(string error)
        {
            if (WithUi)
            {
                YGUIWarnings.Instance.ShowMessage(error);
            }
        }

		public static YGUITooltip Tooltip => YGUITooltip.Instance;

		public static YGUIEditor EditorGUI => YGUIEditor.Instance;

		public static bool InGenesys => YGUIEditor.Instance != null;

		public static YGUIPanelManager PanelManager => YGUIPanelManager.Instance;

        public static EventSystem YEventSystem => EventSystem.current;

        public static YGUIInteractionPanel InteractionPanelGUI => YCanvasGUI.InteractionPanel;

        /// <summary>
        /// False when the controls singleton is missing; otherwise true only while the active
        /// controller type is GAMEPAD.
        /// </summary>
        public static bool GamepadActive
        {
            get
            {
                if (CControls.Instance == null)
                {
                    return false;
                }

                return CControls.Instance.ActiveControllerType == ControllerType.GAMEPAD;
            }
        }
    }
}
