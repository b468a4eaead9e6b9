/*
 * Debug command that applies a given amount of damage to an entity found by its numeric uid, with
 * an optional damage type and cause named by enum member.
 */
using System;

namespace ylands.cc
{
	internal class CCDealDmg : WorldChangeConsoleCommand
	{
		private CCDealDmg()
			: base("dd", "deal damage", 1f)
		{
		}
		protected override void ChangeState(ConsoleCommand.ExecutionContext context)
		{
			uint uid;
			float amount;
			string[] args = context.Input.Split(new char[0]);
			// Both the uid and the amount must parse; words after the fourth are ignored.
			if (args.Length < 2 || !uint.TryParse(args[0], out uid) || !float.TryParse(args[1], out amount))
			{
				context.WarningMessage("usage: /dd target_uid value [type] [cause]");
				return;
			}
			// Type and cause default to the _BEGIN and _START members when omitted. Enum.Parse
			// ignores case and also accepts numeric strings, and any parse failure stops with a
			// warning.
			DamageType damageType = DamageType._BEGIN;
			if (args.Length > 2)
			{
				try
				{
					damageType = (DamageType)Enum.Parse(typeof(DamageType), args[2], true);
				}
				catch (Exception)
				{
					context.WarningMessage("unknown damage type");
					return;
				}
			}
			DamageCause damageCause = DamageCause._START;
			if (args.Length > 3)
			{
				try
				{
					damageCause = (DamageCause)Enum.Parse(typeof(DamageCause), args[3], true);
				}
				catch (Exception)
				{
					context.WarningMessage("unknown damage cause");
					return;
				}
			}
			Entity entity = ylands.g.World.GetEntity(new Yuid(uid));
			if (entity == null)
			{
				context.WarningMessage("unknown target");
				return;
			}
            // No attacker is passed with the damage.
            entity.UReceiveDamage(amount, null, damageCause, damageType);
        }
	}
}
