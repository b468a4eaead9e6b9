/*
 * Turns on periodic memory logging in CTestingTerrain, with the period in seconds taken from the
 * first word of the input.
 */
using UnityEngine;
using ylands;

namespace ylands.cc
{
	class CCLogMemory : ConsoleCommand
	{
		CCLogMemory()
			: base(
				"logmem",
				"logs memory")
		{
		}

		public override void Process(ExecutionContext context)
		{
			string[] split = context.Input.Split();

			float periodicity = 600;

			if (split.Length >= 1)
			{
				// Only the first token is read, so "300 extra" logs every 300 s. Text, or a value
				// rejected by IsSpecialOrNegative, shows usage.
				if(!float.TryParse(split[0], out periodicity) || periodicity.IsSpecialOrNegative())
				{
					context.WarningMessage("usage: /logmem log_periodicity_in_seconds");
					return;
				}
			}

			context.SystemMessage("Memory logging enabled " + (int) periodicity + " s");
			CTestingTerrain.Instance.TurnOnGCLog(periodicity);
		}
	}
}
