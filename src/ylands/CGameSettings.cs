/*
 * Holds fixed ranges for graphics, mouse and audio settings, and works out whether vertical camera
 * input is inverted from the active controller type and per-device console variables.
 */
using UnityEngine;

namespace ylands
{
	public static class CGameSettings
	{
		public const float GFX_GUI_SCALE_MIN = 0.75f;
		public const float GFX_GUI_SCALE_MAX = 1f;
		public const float GFX_FOV_MIN = 40.0f;
		public const float GFX_FOV_MAX = 90.0f;
		public const float GFX_FOV_DEFAULT = 50f;

		public const float MOUSE_SENSITIVITY_MIN = -5;
		public const float MOUSE_SENSITIVITY_MAX = 5;
		public const float AUDIO_MUSIC_VOLUME = 0.5f;


		public static bool ControlsCameraInvert3rd
		{
			// For a gamepad the invert variable is negated, so inversion is on when it is false;
			// for keyboard it is on when true; any other controller type yields false.
			get { return ( CSingleton<CControls>.Instance.ActiveControllerType == ControllerType.GAMEPAD && !CvarControlsCamera3rdYInvertGamepad.Value ) || ( CSingleton<CControls>.Instance.ActiveControllerType == ControllerType.KEYBOARD && CvarControlsCamera3rdYInvert.Value ); }
		}
		public static bool ControlsCameraInvertFPS
		{
			// Same rule as the third-person property, using the first-person variables.
			get { return ( CSingleton<CControls>.Instance.ActiveControllerType == ControllerType.GAMEPAD && !CvarControlsCameraFPSYInvertGamepad.Value ) || ( CSingleton<CControls>.Instance.ActiveControllerType == ControllerType.KEYBOARD && CvarControlsCameraFPSYInvert.Value ); }
		}
	}
}
