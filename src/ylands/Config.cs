/*
 * Declares four int-backed settings enums, each ending in _COUNT. In ControllerType, INVALID is
 * -1, so _COUNT is 2 even though there are three members.
 */
namespace ylands
{
	public enum ControllerType : int
	{
		/// <summary>
		/// No controller in use.
		/// </summary>
		INVALID = -1,
		KEYBOARD = 0,
		GAMEPAD = 1,
		_COUNT
	}

	/// <summary>
	/// Here KEYBOARD is 1 and GAMEPAD is 2, whereas in ControllerType they are 0 and 1, so casting
	/// between the two enums shifts the meaning.
	/// </summary>
	public enum ControllerTypeSelection : int
	{
		AUTO = 0,
		KEYBOARD = 1,
		GAMEPAD = 2,
		_COUNT
	}

	public enum GamepadTrigger : int
	{
		LeftTrigger = 0,
		RightTrigger = 1,

		DpadLeft = 2,
		DpadRight = 3,
		DpadUp = 4,
		DpadDown = 5,
		_COUNT
	}

	public enum GfxQualityPresetLevel : int
	{
		Low = 0,
		Medium = 1,
		High = 2,
		Ultra = 3,
		_COUNT
	}
	
} // namespace ylands
