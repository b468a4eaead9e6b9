/*
 * Inspection and tuning commands. They send world statistics and object dumps to chat, the Unity
 * log or a file, and they write a terrain loading log. Others set an FPS cap, print the local
 * player's state values and toggle intelligent snapping. None of these classes keeps state between
 * calls.
 */
using ylands;
using System.IO;

namespace ylands.cc
{
	class CDumpWorldStats : ConsoleCommand
	{
		CDumpWorldStats()
			: base(
				"worldstats",
				"show world stats")
		{
		}

		public override void Process(ExecutionContext context)
		{
			string stats = g.GameState.World.GetStatString();
			// The same text goes both to chat and to the Unity log.
			context.SystemMessage(stats);

			UnityEngine.Debug.Log(stats);
		}
	}


	class CMakeObjDump : ConsoleCommand
	{

		CMakeObjDump()
			: base(
				"makeodump",
				"make object dump")
		{
		}

		public override void Process(ExecutionContext context)
		{
			string dumpStr = g.World.Dump();
			UnityEngine.Debug.Log(dumpStr);
			
			// The path is relative, so the file lands in the process's working directory and is
			// overwritten each time. Process.Start then asks the operating system to open it.
			File.WriteAllText("objdump.txt", dumpStr);
			
			System.Diagnostics.Process.Start("objdump.txt");
		}
	}

	class CTerrainDump : ConsoleCommand
	{

		CTerrainDump()
			: base(
				"tdd",
				"dump terrain log")
		{
		}

		public override void Process(ExecutionContext context)
		{
			// The returned log path is dropped here, whereas the progress command reports it.
			LoadingProgress.Instance.MakeLog();
		}
	}

	[PublicCommand]
	class CFPSCap : ConsoleCommand
	{
		CFPSCap()
			: base(
				"fpscap",
				"caps fps at given value")
		{
		}

		public override void Process(ExecutionContext context)
		{
			int fps = 0;
			// The accepted range is 5 to 150 inclusive. The value is stored in the CvarGfxFpsCap
			// variable.
			if (int.TryParse(context.Input, out fps) && fps >= 5 && fps <= 150)
			{
				CvarGfxFpsCap.Value = fps;
				context.SystemMessage("FPS max set to " + fps);
			}
			else
			{
				context.WarningMessage("usage: /fpscap 5-150");
			}
		}
	}

	class CCDumpStates : ConsoleCommand
	{
		CCDumpStates()
			: base(
				"dumpstates",
				"dump current player state values")
		{
		}

		public override void Process(ExecutionContext context)
		{
			var player = g.Player;
			string target = string.Empty;
			// Reads the first seven state slots by index, each named from
			// YUnitStateDefinitions.Values at the same index. Current and Max are truncated to
			// int, so 79.6 of 100 prints as "79/100; ".
			for (int i = 0; i < 7; ++i)
			{
				var stateValue = player.GetStateValue(i);
				target += string.Format("{0} {1}/{2}; ", YUnitStateDefinitions.Values[i].Name, (int)stateValue.Current, (int)stateValue.Max);
			}
			context.SystemMessage(target);
		}
	}


	class CCIntelligentSnapping : ConsoleCommand
	{
		CCIntelligentSnapping()
			: base(
				"intelsnap",
				"toggle intelligent snapping")
		{
		}

		public override void Process(ExecutionContext context)
		{
			int result;
			if (int.TryParse(context.Input, out result) && (result == 0 || result == 1))
			{
				g.Placer.IntelligentSnapping = result == 1;
				context.SystemMessage("intelsnap {0}", result == 1 ? "enabled" : "disabled");
			}
			else
			{
				context.WarningMessage("usage: /intelsnap 0|1");
			}
		}
	}
}
