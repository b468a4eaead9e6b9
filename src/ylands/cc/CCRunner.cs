/*
 * Debug command that sets the issuing player's speed hack multiplier and flushes it as a property
 * change.
 */
using global::ylands;
using global::ylands.gui;

namespace ylands.cc
{
    class CCRunner : WorldChangeConsoleCommand
    {
        private CCRunner()
            : base("runner", "toggle runspeed hack", 1f)
        {
        }
        protected override void ChangeState(ConsoleCommand.ExecutionContext context)
        {
            float speedMod;
            // Values for which FloatUtil.IsSpecialOrNegative is true are rejected. Others, such as
            // 2.5, are accepted even though the usage text shows only 0|1.
            if (float.TryParse(context.Input, out speedMod) && !FloatUtil.IsSpecialOrNegative(speedMod))
            {
                context.Instigator.SpeedHackMod = speedMod;
                Entity.FlushPropertyChanges(context.Instigator);

                context.SystemMessage("runner speed hack mod {0}", new object[] { speedMod });
            }
            else
            {
                context.WarningMessage("usage: /runner 0|1");
            }
        }
    }
}
