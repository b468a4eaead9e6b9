using System;
using ylands;
namespace ylands.cc
{
	/// <summary>
	/// Adds to a base attribute chosen by enum name or number.
	/// </summary>
	internal class CModBaseAttribute : WorldChangeConsoleCommand
	{
		private CModBaseAttribute()
			: base("mba", "modify base attribute", 1f)
		{
		}
		protected override void ChangeState(ConsoleCommand.ExecutionContext context)
		{
			int num;
			int num2;
			string[] array = context.Input.Split(new char[0]);
			if (array.Length != 2 || !int.TryParse(array[1], out num2))
			{
				PrintUsage(context);
				return;
			}
			try
			{
				// The name is tried first with case ignored; when that fails, a plain number is
				// accepted.
				num = (int)Enum.Parse(typeof(PlayerAttribute), array[0], true);
			}
			catch (Exception)
			{
				if (!int.TryParse(array[0], out num))
				{
					num = -1;
				}
			}
			// Only indexes 0..26 are accepted; -1 marks an input that was neither a name nor a
			// number.
			if (num < 0 || num >= 27)
			{
				PrintUsage(context);
				return;
			}
			PlayerAttribute playerAttribute = (PlayerAttribute)num;
			context.Instigator.ModBaseAttribute(playerAttribute, num2);
			// Flushes before reading the value back for the reply.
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
