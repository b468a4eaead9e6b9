/*
 * Command that shows the tutorial hint named by the first word of the input, with no privilege or
 * master check.
 */
using ylands.gui;
using ylands.persistence;

namespace ylands.cc
{
	internal class CShowTutHint : ConsoleCommand
	{
		private CShowTutHint()
			: base("tut", "shows tutorial hint with given id")
		{
		}
		public override void Process(ConsoleCommand.ExecutionContext context)
		{
			string[] args = context.Input.Split(new char[0]);
            global::CSingleton<YGUICanvas>.Instance.TutorialHintPanel.ShowHint(args[0].ToString());
		}
	}
}
