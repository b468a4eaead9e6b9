using System;
using System.Linq;
using ylands;
namespace ylands.cc
{
	/// <summary>
	/// Sets another player's privilege level, capped at the instigator's own.
	/// </summary>
	internal class CGrantPlayerPrivilege : WorldChangeConsoleCommand
	{
		private CGrantPlayerPrivilege()
			: base("mpp", "mod player privilege", 5f)
		{
		}
		protected override void ChangeState(ConsoleCommand.ExecutionContext context)
		{
			uint num;
			int num2;
			string[] array = context.Input.Split(new char[0]);
			if (array.Length != 2 || !uint.TryParse(array[0], out num) || !int.TryParse(array[1], out num2))
			{
				PrintUsage(context);
				return;
			}
			Player player = g.World.GetEntity(new Yuid(num)) as Player;
			if (player == null)
			{
                context.WarningMessage("{0} is not a player", new object[]
				{
					num.ToString()
				});
				return;
			}
            // The local player skips the rank check; anyone else needs strictly higher privilege
            // than the target.
            if (context.Instigator != g.Player && PlayerPrivilege.Get(context.Instigator) <= PlayerPrivilege.Get(player))
			{
				context.WarningMessage("{0} is more privileged than you", new object[]
				{
					num.ToString()
				});
				return;
			}
			// Clamps the level, e.g. asking for 100 while holding 5 grants 5.
			num2 = Math.Min(num2, (int)PlayerPrivilege.Get(context.Instigator));
			player.SetPrivilegeAccessLevel((float)num2);
			Entity.FlushPropertyChanges(player);
			context.SystemMessage("{0}'s privilege level = {1}", new object[]
			{
				num.ToString(),
				num2
			});
		}
		public void PrintUsage(ConsoleCommand.ExecutionContext context)
		{
			context.WarningMessage("usage: /gpp privilidge_access_level");
		}
	}
}
