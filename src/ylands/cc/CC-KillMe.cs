/*
 * Public commands that let a player kill their own character, with killself declared as an alias
 * of killme.
 */
using ylands;

namespace ylands.cc
{
	[PublicCommandAttribute]
	internal class CKillMe : WorldChangeConsoleCommand
	{
		CKillMe() : base(
			"killme",
			"kills the player",
			10)
		{
		}

		protected override void ChangeState(ExecutionContext context)
		{
			// The 100000 damage is credited to the player themselves, with the WRATH_OF_ADMIN
			// cause.
			context.Instigator.UReceiveDamage(100000, context.Instigator, DamageCause.WRATH_OF_ADMIN, DamageType._BEGIN);
			context.WarningMessage("Rest in peace, {0}!".Fmt(context.Instigator.NameTr));
		}
	}

	[PublicCommandAttribute, AliasOf(typeof(CKillMe))]
	internal class CKillSelf : ConsoleCommand
	{
		CKillSelf() : base(
			"killself",
			"kills the player")
		{
		}
	}
}
