/*
 * Console command haiku that prints a fixed three-line system message.
 */
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    class CCShowHaiku : ConsoleCommand {

        CCShowHaiku() : base("haiku", "show haiku") {
        }

        public override void Process(ConsoleCommand.ExecutionContext context) {
            context.SystemMessage(
                "Haikus are easy,\n" +
                "But sometimes they don't make sense\n" +
                "Refrigerator.");
        }
    }
}
