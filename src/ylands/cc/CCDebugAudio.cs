/*
 * Turns the environment audio debug view on or off. Any nonzero integer means on and zero means
 * off; non-numeric input shows usage.
 */
using ylands.gui;

namespace ylands.cc
{
	class CCDebugAudio : ConsoleCommand
	{
		CCDebugAudio()
			: base(
				"debugaudio",
				"show or hide audio debug info")
		{
		}

		public override void Process(ExecutionContext context)
		{
			int result;
			if (int.TryParse(context.Input, out result))
			{
				CDebugPanelsManager.Instance.ToggleEnvAudioDebug(result != 0);
				context.SystemMessage("audio debug view {0}", result != 0 ? "on" : "off");
			}
			else
			{
				context.WarningMessage("usage: /debugaudio 1|0 to turn audio debug view on/off");
			}
		}
	}
}
