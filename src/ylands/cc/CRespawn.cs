/*
 * Command that respawns a player given by uid, but only if that player is dead.
 */
namespace ylands.cc
{
	internal class CRespawn : GuidTargetedCommand
	{
        private CRespawn()
            : base("respawn", "respawn dead player", 5f)
		{
		}
		protected override void ChangeState(ConsoleCommand.ExecutionContext context)
		{
			uint id;
			if (uint.TryParse(context.Input, out id))
			{
				Yuid yuid = new Yuid(id);
				Player player = g.World.GetEntity(yuid) as Player;
				if (player != null && !player.IsAlive)
				{
					WuPlayerCharacterRespawn.Fire(player);
					context.WarningMessage("revived {0}", new object[]
					{
						player.Name
					});
					return;
				}
			}
            // This warning is reached alike for a bad number, a non-player entity and a living
            // player.
            context.WarningMessage("{0} is not a dead player", new object[]
            {
                context.Input
            });
        }
    }
}
