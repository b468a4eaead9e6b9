/*
 * Console command console that turns console output on only for the input 1; any other input,
 * including none, turns it off.
 */
using ylands.gui;

namespace ylands.cc {
    class CDisableConsoleOutput : ConsoleCommand {
        private CDisableConsoleOutput() : base("console", "Enable/disable console output") {
        }

        public override void Process(ExecutionContext context) {
            YGUIConsole.Instance.OutputDisabled = context.Input != "1";
        }
    }
}
