/*
 * Commands that reset the stored basic-feedback marker in PlayerPrefs and rename the current world
 * through its settings name.
 */
using ylands.gui;
using ylands;

namespace ylands.cc
{
	internal class CCResetFeedback : ConsoleCommand
	{
		CCResetFeedback()
			: base(
				"resetfeedback",
				"allows repeated sending of basic feedback")
		{
		}

		public override void Process(ExecutionContext context)
		{
			// Writing "0" overwrites the value stored under this key, so the feedback can be sent
			// again.
			UnityEngine.PlayerPrefs.SetString("lastGenFeebackSentForVer", "0");

			context.SystemMessage("basic feedback can be sent again");
		}
	}

	internal class CCRename : ConsoleCommand
	{
		CCRename()
			: base(
				"rename",
				"rename current world")
		{
		}

		public override void Process(ExecutionContext context)
		{
			// Empty input is rejected. Any other text, spaces included, becomes the name exactly
			// as typed.
			if (context.Input.Length == 0)
			{
				context.WarningMessage("name must not be empty");
				return;
			}

			g.GameState.Settings.mName = context.Input;
			context.SystemMessage("now living in '{0}'", context.Input);
		}
	}
}
