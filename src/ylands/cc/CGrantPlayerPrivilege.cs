/*
 * Command mpp that sets another player's privilege level by uid, capped at the issuing player's
 * own level.
 */
using System;
using System.Linq;
using ylands;
namespace ylands.cc
{
	internal class CGrantPlayerPrivilege : WorldChangeConsoleCommand
	{
		private CGrantPlayerPrivilege()
			: base("mpp", "mod player privilege", 5f)
		{
		}
		protected override void ChangeState(ConsoleCommand.ExecutionContext context)
		{
			uint uid;
			int level;
			string[] args = context.Input.Split(new char[0]);
			if (args.Length != 2 || !uint.TryParse(args[0], out uid) || !int.TryParse(args[1], out level))
			{
				PrintUsage(context);
				return;
			}
			Player player = g.World.GetEntity(new Yuid(uid)) as Player;
			if (player == null)
			{
                context.WarningMessage("{0} is not a player", new object[]
				{
					uid.ToString()
				});
				return;
			}
            // The instigator who is g.Player skips this check. Anyone else must strictly outrank
            // the target, so equal levels are refused.
            if (context.Instigator != g.Player && PlayerPrivilege.Get(context.Instigator) <= PlayerPrivilege.Get(player))
			{
				context.WarningMessage("{0} is more privileged than you", new object[]
				{
					uid.ToString()
				});
				return;
			}
			// The level is capped at the instigator's own level; for example, asking for 100 at
			// level 5 sets 5. Values below the cap, negatives included, pass through unchanged.
			level = Math.Min(level, (int)PlayerPrivilege.Get(context.Instigator));
			player.SetPrivilegeAccessLevel((float)level);
			Entity.FlushPropertyChanges(player);
			context.SystemMessage("{0}'s privilege level = {1}", new object[]
			{
				uid.ToString(),
				level
			});
		}
		public void PrintUsage(ConsoleCommand.ExecutionContext context)
		{
			context.WarningMessage("usage: /gpp privilidge_access_level");
		}
	}
}
