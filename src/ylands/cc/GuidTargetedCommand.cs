
/*
 * Base for commands aimed at one entity by uid. Process first rewrites the input to a uid string,
 * accepting "-focus", "-self" or nothing. It then runs ChangeState directly on the master and
 * refuses callers below the required privilege. Otherwise it sends the command and the rewritten
 * input as an execution request, so the request carries a uid.
 */
namespace ylands.cc
{
	internal abstract class GuidTargetedCommand : WorldChangeConsoleCommand
	{
        protected GuidTargetedCommand(string cmd, string desc, float privilege)
            : base(cmd, desc, privilege)
		{
		}
        /// <summary>
        /// Empty input tries the focused entity first and falls back to the instigator, while
        /// "-focus" with nothing focused warns and fails. A true result only means the input parses
        /// as a uint, not that such an entity exists.
        /// </summary>
        protected static bool ReplaceSelfOrFocus(ConsoleCommand.ExecutionContext context)
		{
			if (context.Input.Equals("-focus") || context.Input.Length == 0)
			{
				Entity entity = g.Focusables.Focus.Entity;
				if (entity != null)
				{
					context.Input = entity.Uid.ToString();
					return true;
				}
				if (context.Input.Length != 0)
				{
					context.WarningMessage("no target");
					return false;
				}
			}
			if (context.Input.Equals("-self") || context.Input.Length == 0)
			{
				context.Input = context.Instigator.Uid.ToString();
				return true;
			}
			uint uid;
			if (!uint.TryParse(context.Input, out uid))
			{
				context.WarningMessage("{0} is not a guid", new object[]
				{
					context.Input
				});
				return false;
			}
			return true;
		}
		public override void Process(ConsoleCommand.ExecutionContext context)
		{
			if (!GuidTargetedCommand.ReplaceSelfOrFocus(context))
			{
				return;
			}
            if (g.IsMaster)
            {
                this.ChangeState(context);
            }
            else if (PlayerPrivilege.Get(context.Instigator) < base.Requiredprivilege)
            {
                context.WarningMessage("I don't have the right to do that");
            }
            else
            {
                WorldChangeConsoleCommand.CommandExecutionRequest.Send(base.Command, context.Input);
            }
		}
	}
}
