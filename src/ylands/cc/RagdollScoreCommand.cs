/*
 * Console command showscore that sets the issuing player's ShowScore to true for the input on and
 * to false for anything else, then reports the choice.
 */
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    class RagdollScoreCommand : ConsoleCommand {
        private RagdollScoreCommand() : base("showscore", "show ragdoll score") {
        }

        public override void Process(ConsoleCommand.ExecutionContext context) {
            Player player = context.Instigator;
            bool show = context.Input.Equals("on");
            player.ShowScore = show;
            context.SystemMessage("Turning ragdoll score " + (show ? "on" : "off"));
        }
    }
}
