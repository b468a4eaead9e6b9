/*
 * Public command that clears the read state of tutorial hints through TutorialHintEntryProcessor
 * and confirms in chat.
 */
using UnityEngine;
using ylands;

namespace ylands.cc
{
	[PublicCommand]
	class CCClearTutHintsReadState : ConsoleCommand
	{
		CCClearTutHintsReadState()
			: base(
				"resethints",
				"resets tutorial hint states")
		{
		}

		public override void Process(ExecutionContext context)
		{
			ylands.TutorialHintEntryProcessor.ResetHintReadState();
			context.SystemMessage("tutorial hints read state cleared");
		}
	}
}
