/*
 * Console commands that save the editor's current selection as a blueprint file and load one back
 * at the point where the reticle meets terrain. Two more commands switch placing blueprints from
 * one world on and off. The save and load commands build their paths through
 * CCBlueprintSave.GetPath, so a file written by bpsave is looked up by bpload in the same folder
 * with the same ".bytes" suffix.
 */
using System;
using System.IO;
using UnityEngine;
using ylands;

namespace ylands.cc
{
	internal class CCBlueprintSave : ConsoleCommand
	{
		CCBlueprintSave()
			: base(
				"bpsave",
				"Starts building from blueprint")
		{
		}

		public override void Process(ExecutionContext context)
		{
			
			// The folder is created on first use. GetPath with an empty name returns the folder
			// itself, ending in a separator.
			if (!Directory.Exists(GetPath(string.Empty)))
			{
				Directory.CreateDirectory(GetPath(string.Empty));
			}

			Blueprint cb = g.Editor.CreateBlueprintFromSelectedItems(context.Input, Credentials.Id, Credentials.UserName, g.GameState.Scenario.Guid);

			// The file name comes from the blueprint header's name, not straight from the typed
			// input. The ".bytes" suffix must match the one bpload appends.
			File.WriteAllBytes(GetPath(cb.LoadHeader().Name) + ".bytes", cb.ToBytes());

			context.WarningMessage("usage: /bpsave name");
		}

		public static string GetPath(string blueprintName)
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar + "Ylands" + Path.DirectorySeparatorChar + "Composites" + Path.DirectorySeparatorChar + blueprintName;
		}
	}

	internal class CCBlueprintStart : ConsoleCommand
	{
		CCBlueprintStart()
			: base(
				"bpstart",
				"Starts building from blueprint")
		{
		}

		public override void Process(ExecutionContext context)
		{
			g.Editor.StartPlacingBlueprintsFromOneWorld();
		}
	}

	internal class CCBlueprintEnd : ConsoleCommand
	{
		CCBlueprintEnd()
			: base(
				"bpend",
				"Ends building from blueprint")
		{
		}

		public override void Process(ExecutionContext context)
		{
			g.Editor.EndPlacingBlueprintsFromOneWorld();
		}
	}

	internal class CCBlueprintLoad : ConsoleCommand
	{
		CCBlueprintLoad()
			: base(
				"bpload",
				"Starts building from blueprint")
		{
		}

		public override void Process(ExecutionContext context)
		{
			// The input is used as typed for the file name. If no such file exists, the usage text
			// is shown.
			string path = CCBlueprintSave.GetPath(context.Input) + ".bytes";
			if (!File.Exists(path))
			{
				context.WarningMessage("usage: /bpload name");
				return;
			}
			byte[] bytes = File.ReadAllBytes(path);
			Blueprint cb = new Blueprint();
			cb.FromBytes(bytes);

			RaycastHit hitInfo;
			Ray ray = CGameModeManager.Instance.GetScreenRayFromReticle();
			// The ray has no distance limit but tests only the terrain layers. Pointing at the sky
			// or at objects reaches the else branch.
			if (Physics.Raycast(ray, out hitInfo, float.MaxValue, g.Constant.LayerTerrainMask))
			{
				g.Editor.PlaceBlueprint(cb, hitInfo.point, true);
			}
			else
			{
				context.WarningMessage("usage: /bpload name, you must point to terrain");
			}
		}
	}
}
