/*
 * Lets a player store their position by calling mr with no argument and move back to it by calling
 * mr with any argument.
 */
using UnityEngine;
using ylands;

namespace ylands.cc
{
	class CMarkAndRecall : WorldChangeConsoleCommand
	{
		/// <summary>
		/// Marks live in memory on the command instance, keyed by the player's uid cast to int. A
		/// new mark replaces the old one.
		/// </summary>
		private YuidMap<Vector3> _marks = new YuidMap<Vector3>();

		CMarkAndRecall() : base(
			"mr",
			"mark and recall",
			10)
		{
		}

		protected override void ChangeState(ExecutionContext context)
		{
			if (context.Input.Length == 0)
			{
				_marks[(int)context.Instigator.Uid.Value] = context.Instigator.Position;
			}
			else
			{
				Vector3 mark;
				if (!_marks.TryGetValue((int)context.Instigator.Uid.Value, out mark))
				{
					context.WarningMessage("no mark stored");
					return;
				}

				// The target is 0.2 units above the stored position, and the completion callback
				// does nothing.
				context.Instigator.DoMaybeLongMove(mark + Vector3.up * 0.2f, () => { });
			}
		}
	}
}
