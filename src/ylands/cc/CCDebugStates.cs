/*
 * Debug command that turns the states debug panel on or off from an integer argument.
 */
using ylands;
namespace ylands.cc
{
    internal class CCDebugStates : WorldChangeConsoleCommand
    {
        private CCDebugStates()
            : base("debugstates", "show or hide states debug info", 1f)
        {
        }
        protected override void ChangeState(ConsoleCommand.ExecutionContext context)
        {
            int onOff;
            if (int.TryParse(context.Input, out onOff))
            {
                // Any nonzero integer, such as 2 or -1, counts as on; only 0 turns it off, and a
                // non-integer prints usage.
                global::CSingleton<ylands.gui.CDebugPanelsManager>.Instance.ToggleStatsDebug(onOff != 0);
                context.SystemMessage("states debug view {0}", new object[]
                {
                    (onOff != 0) ? "on" : "off"
                });
            }
            else
            {
                context.WarningMessage("usage: /debugstates 1|0 to turn state debug view on/off");
            }
        }
    }
}
