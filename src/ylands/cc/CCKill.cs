/*
 * Command that deals 100000 damage, credited to the issuing player with cause WRATH_OF_ADMIN, to
 * an entity given by uid.
 */
namespace ylands.cc
{
    internal class CCKill : GuidTargetedCommand
	{
		private CCKill()
            : base("kill", "kill entities", 1f)
		{
		}
		protected override void ChangeState(ConsoleCommand.ExecutionContext context)
		{
			uint id;
			if (uint.TryParse(context.Input, out id))
			{
				Yuid yuid = new Yuid(id);
				Entity entity = g.World.GetEntity(yuid);
				// The issuing player is excluded as a target. "-self", which the base rewrites to
				// the instigator's uid, therefore ends at "unknown target", as do a bad number and
				// an unknown uid.
				if (entity != null && entity != context.Instigator)
				{
                    entity.UReceiveDamage(100000f, context.Instigator, DamageCause.WRATH_OF_ADMIN, DamageType._BEGIN);
					context.WarningMessage("perish {0}!", new object[]
					{
						entity.Name
					});
					return;
				}
			}
			context.WarningMessage("unknown target");
		}
	}
}
