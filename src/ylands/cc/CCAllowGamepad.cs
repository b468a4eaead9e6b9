using ylands.gui;

namespace ylands.cc
{
	class CCAllowGamepad : ConsoleCommand
	{
		CCAllowGamepad()
			: base(
				"gamepad",
				"gamepad will be detected")
		{
		}

		public override void Process(ExecutionContext context)
		{
			int result;
			if (int.TryParse(context.Input, out result))
			{
				// On lets the controller type follow the detected device; off keeps the keyboard.
				context.SystemMessage("gamepad allowed {0}", result != 0 ? "on" : "off");

				CControls.Instance.CurrentSelectionType = result != 0 ? ControllerTypeSelection.AUTO : ControllerTypeSelection.KEYBOARD;
			}
			else
			{
				context.WarningMessage("usage: /gamepad 1|0 to allow gamepad to be detected");
			}
		}
	}
}
