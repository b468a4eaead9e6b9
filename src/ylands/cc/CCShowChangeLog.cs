/*
 * Opens the changelog panel and confirms in chat.
 */
using ylands.gui;

namespace ylands.cc
{
	class CCShowChangeLog : ConsoleCommand
	{
		CCShowChangeLog()
			: base(
				"changelog",
				"shows current changelog")
		{
		}

		public override void Process(ExecutionContext context)
		{
			CGUIChangeLogPanel.Instance.Show();
			context.SystemMessage("Showing changelog");
		}
	}
}
