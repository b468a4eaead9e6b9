/*
 * Debug command that resets the issuing player's states to their defaults and flushes the property
 * changes.
 */
using ylands;
namespace ylands.cc
{
	internal class CCHeal : WorldChangeConsoleCommand
	{
		private CCHeal()
			: base("heal", "reset all player states to max", 1f)
		{
		}
		protected override void ChangeState(ConsoleCommand.ExecutionContext context)
		{
			context.Instigator.StatesLoadDefaults();
			context.SystemMessage("Rejuvenated", new object[0]);
			Entity.FlushPropertyChanges(context.Instigator);
		}
	}
}
