/*
 * Console command randomencamount that posts the world's count of generated random encounters as a
 * chat entry from me.
 */
using UnityEngine;
using ylands.gui;

namespace ylands.cc {
    class CShowRandomEncounterCount : ConsoleCommand {
        private CShowRandomEncounterCount()
            : base("randomencamount", "Show how many random encounters were generated on the current Yland.") {
        }

        public override void Process(ExecutionContext context) {
            CSingleton<CChat>.Instance.AddChatEntry(CChat.BasicMessage("Amount of generated random encounters: " + g.World.RandomEncounterGeneratedCount, "me"));
        }
    }
}
