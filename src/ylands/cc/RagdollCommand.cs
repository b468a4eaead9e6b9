/*
 * Console world-change command ragdoll that puts the issuing player into ragdoll for the input on
 * and raises them from it for anything else.
 */
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    class RagdollCommand : WorldChangeConsoleCommand {
        private RagdollCommand() : base("ragdoll", "test ragdoll command", 50f) {
        }

        protected override void ChangeState(ConsoleCommand.ExecutionContext context) {
            Player player = context.Instigator;
            bool enable = context.Input.Equals("on");
            // Fires only when the state would change, but the message is printed either way.
            if (enable && !player.IsRagdolled)
                WuEnterRagdoll.Fire(player);
            else if (!enable && player.IsRagdolled)
                WuRiseFromRagdoll.Fire(player, false);
            context.SystemMessage("Turning ragdoll " + ((enable) ? "on" : "off"));
        }
    }
}
