/*
 * Writes a debug log of loading progress and reports in chat the path returned by MakeLog.
 */
using ylands;

namespace ylands.cc
{
	internal class CCLogProgress : ConsoleCommand
	{
		CCLogProgress()
			: base(
				"progress",
				"makes debug log of loading progress"
				)
		{
		}

		public override void Process(ExecutionContext context)
		{
			var logPath = LoadingProgress.Instance.MakeLog();
			context.SystemMessage("Log generated in " + logPath);
		}
	}
}
