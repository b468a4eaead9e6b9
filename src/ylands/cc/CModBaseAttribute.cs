/*
 * Command mba that changes one base attribute of the issuing player by an integer amount. The
 * attribute is picked by PlayerAttribute name or number, and the new value is reported.
 */
using System;
using ylands;
namespace ylands.cc
{
	internal class CModBaseAttribute : WorldChangeConsoleCommand
	{
		private CModBaseAttribute()
			: base("mba", "modify base attribute", 1f)
		{
		}
		protected override void ChangeState(ConsoleCommand.ExecutionContext context)
		{
			int attributeIndex;
			int amount;
			string[] args = context.Input.Split(new char[0]);
			if (args.Length != 2 || !int.TryParse(args[1], out amount))
			{
				PrintUsage(context);
				return;
			}
			try
			{
				// Enum.Parse ignores case and accepts numeric strings itself. The catch falls back
				// to int parsing and uses -1 as an out-of-range marker.
				attributeIndex = (int)Enum.Parse(typeof(PlayerAttribute), args[0], true);
			}
			catch (Exception)
			{
				if (!int.TryParse(args[0], out attributeIndex))
				{
					attributeIndex = -1;
				}
			}
			// Both routes are bounded by _COUNT, so a number that Enum.Parse accepts but that
			// names no member is still rejected.
			if (attributeIndex < 0 || attributeIndex >= (int)PlayerAttribute._COUNT)
			{
				PrintUsage(context);
				return;
			}
			PlayerAttribute playerAttribute = (PlayerAttribute)attributeIndex;
			context.Instigator.ModBaseAttribute(playerAttribute, amount);
			Entity.FlushPropertyChanges(context.Instigator);
            context.SystemMessage("{0}={1}", new object[]
			{
				playerAttribute,
				context.Instigator.GetAttributeValue(playerAttribute)
			});
		}
		public void PrintUsage(ConsoleCommand.ExecutionContext context)
		{
			context.WarningMessage("usage: /mps|modpassiveskill skill_id|skill_name");
		}
	}
}
