/*
 * Public commands for the free camera: toggling it, storing the current view in one of nine slots,
 * and running the camera through stored views. Storing and running both go through
 * g.CameraMgr.FreeCam, so views stored by setcameraview are the ones runcamera plays.
 */
using ylands;
using ylands.gui;

namespace ylands.cc
{
	[PublicCommand]
	class CCFreeCamera : ConsoleCommand
	{
		CCFreeCamera()
			: base(
				"freecamera",
				"toggles free camera")
		{
		}

		public override void Process(ExecutionContext context)
		{
			// Without a player character form, the command does nothing and prints nothing.
			if (CGameModeManager.Instance.HasPlayerCharacterForm())
			{
				g.CameraMgr.ToggleFreeCamera();
			}
		}
	}

	[PublicCommand]
	class CCStoreFreeCameraView : ConsoleCommand
	{
		CCStoreFreeCameraView()
			: base(
				"setcameraview",
				"stores current free camera view")
		{
		}

		public override void Process(ExecutionContext context)
		{
			int index;
			if (int.TryParse(context.Input, out index) && index >= 1 && index <= 9)
			{
				g.CameraMgr.FreeCam.StoreView(index);
				context.SystemMessage("Free camera view #{0} stored", index);
			}
			else
			{
				context.WarningMessage("usage: /setcameraview 1-9");
			}
		}
	}

	[PublicCommand]
	class CCRunFreeCameraView : ConsoleCommand
	{
		CCRunFreeCameraView()
			: base(
				"runcamera",
				"runs camera through stored views")
		{
		}

		public override void Process(ExecutionContext context)
		{
			if (g.IsScenarioEditorMode)
			{
				context.WarningMessage("runcamera command does not work in editor");
				return;
			}

			string msg;
			// The input is split on whitespace and passed whole to RunCamera. If it fails,
			// RunCamera's message is shown as the warning.
			if (!g.CameraMgr.FreeCam.RunCamera(DebugUtil.SplitWhitesplace(context.Input), out msg))
			{
				context.WarningMessage(msg);
			}
		}
	}
}
