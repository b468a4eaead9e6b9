/*
 * Console toggles for placement and debug views, each parsing one integer argument and answering
 * bad input with a usage warning. Most accept only 0 or 1 and set a flag on the placer, the save
 * indicator or the debug panels manager. drot instead picks one of 24 fixed rotations for the
 * placement preview.
 */
using UnityEngine;
using ylands;

namespace ylands.cc
{
	class CCBuildingGizmos : ConsoleCommand
	{
		CCBuildingGizmos()
			: base(
				"bgizmo",
				"toggle building gizmo")
		{
		}

		public override void Process(ExecutionContext context)
		{
			int result;
			// Only exactly 0 or 1 is accepted. Inputs such as "2" or text fall through to the
			// usage warning.
			if (int.TryParse(context.Input, out result) && (result == 0 || result == 1))
			{
				// All four placer helpers follow the same switch, so this command cannot set them
				// separately.
				g.Placer.ShowSnappingCube = result == 1;
				g.Placer.ShowSnappingPlane = result == 1;
				g.Placer.ShowRaycastHitPoint = result == 1;
				g.Placer.ShowSnappingHelperCubes = result == 1;
				context.SystemMessage("bgizmo {0}", result == 1 ? "enabled" : "disabled");
			}
			else
			{
				context.WarningMessage("usage: /bgizmo 0|1");
			}
		}
	}

	class CCSaveIndicator : ConsoleCommand
	{
		CCSaveIndicator()
			: base(
				"saveind",
				"toggle save indicator")
		{
		}

		public override void Process(ExecutionContext context)
		{
			int result;
			if (int.TryParse(context.Input, out result) && (result == 0 || result == 1))
			{
				// The meaning is inverted compared with the other toggles: 1 disables the
				// indicator and 0 enables it. The message reports the state that way.
				YGUISavingIndicator.SaveIndicatorDisabled = result == 1;
				context.SystemMessage("saving indicator: {0}", result == 1 ? "disabled" : "enabled");
			}
			else
			{
				context.WarningMessage("usage: /saveind 0|1");
			}
		}
	}

	class CCAudioDebug : ConsoleCommand
	{
		CCAudioDebug()
			: base(
				"audebug",
				"toggle audio debug")
		{
		}

		public override void Process(ExecutionContext context)
		{
			int result;
			if (int.TryParse(context.Input, out result) && (result == 0 || result == 1))
			{
				ylands.gui.CDebugPanelsManager.Instance.ToggleDebug(result == 1);
				context.SystemMessage("audio debug: {0}", result == 1 ? "enabled" : "disabled");
			}
			else
			{
				context.WarningMessage("usage: /auddebug 0|1");
			}
		}
	}

	class CCDebugPanel : ConsoleCommand
	{
		CCDebugPanel()
			: base(
				"dp",
				"toggle debug panels")
		{
		}

		public override void Process(ExecutionContext context)
		{
			int result;
			if (int.TryParse(context.Input, out result) && (result == 0 || result == 1))
			{
				ylands.gui.CDebugPanelsManager.Instance.ToggleDebug(result == 1);
				context.SystemMessage("debug panels: {0}", result == 1 ? "enabled" : "disabled");
			}
			else
			{
				context.WarningMessage("usage: /dp 0|1");
			}
		}
	}

	class CCDebugPlacingRot : ConsoleCommand
	{
		CCDebugPlacingRot()
			: base(
				"drot",
				"debug rotates placing block")
		{
		}

		public override void Process(ExecutionContext context)
		{
			int result;
			// Indices 0 to 23 are accepted, one for each cell of the 6 by 4 table. Any other value
			// does nothing and prints nothing.
			if (int.TryParse(context.Input, out result) && (result >= 0 && result < 24))
			{
				// Each row fixes a base tilt: none, 90 about X, 270 about Z, 90 about Z, 270 about
				// X, or 180 about Z. Each column sets the Y angle to 0, 90, 180 or 270. Together
				// they give 24 orientations.
				Quaternion[,] quats = new Quaternion[6, 4];
				quats[0, 0] = Quaternion.Euler(new Vector3(0, 0, 0));
				quats[0, 1] = Quaternion.Euler(new Vector3(0, 90, 0));
				quats[0, 2] = Quaternion.Euler(new Vector3(0, 180, 0));
				quats[0, 3] = Quaternion.Euler(new Vector3(0, 270, 0));

				quats[1, 0] = Quaternion.Euler(new Vector3(90, 0, 0));
				quats[1, 1] = Quaternion.Euler(new Vector3(90, 90, 0));
				quats[1, 2] = Quaternion.Euler(new Vector3(90, 180, 0));
				quats[1, 3] = Quaternion.Euler(new Vector3(90, 270, 0));

				quats[2, 0] = Quaternion.Euler(new Vector3(0, 0, 270));
				quats[2, 1] = Quaternion.Euler(new Vector3(0, 90, 270));
				quats[2, 2] = Quaternion.Euler(new Vector3(0, 180, 270));
				quats[2, 3] = Quaternion.Euler(new Vector3(0, 270, 270));

				quats[3, 0] = Quaternion.Euler(new Vector3(0, 0, 90));
				quats[3, 1] = Quaternion.Euler(new Vector3(0, 90, 90));
				quats[3, 2] = Quaternion.Euler(new Vector3(0, 180, 90));
				quats[3, 3] = Quaternion.Euler(new Vector3(0, 270, 90));

				quats[4, 0] = Quaternion.Euler(new Vector3(270, 0, 0));
				quats[4, 1] = Quaternion.Euler(new Vector3(270, 90, 0));
				quats[4, 2] = Quaternion.Euler(new Vector3(270, 180, 0));
				quats[4, 3] = Quaternion.Euler(new Vector3(270, 270, 0));

				quats[5, 0] = Quaternion.Euler(new Vector3(0, 0, 180));
				quats[5, 1] = Quaternion.Euler(new Vector3(0, 90, 180));
				quats[5, 2] = Quaternion.Euler(new Vector3(0, 180, 180));
				quats[5, 3] = Quaternion.Euler(new Vector3(0, 270, 180));

				// The index is read row by row. For example, 13 gives row 13/4 = 3 and column 13%4
				// = 1, which is Euler(0, 90, 90).
				int big = result / 4;
				int small = result % 4;
				g.Placer.RotatePreview(quats[big, small]);
			}
		}
	}
}
