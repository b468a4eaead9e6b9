/*
 * Console command hptodefault that writes each world entity's prototype MaxHP into its properties
 * 0 and 1.
 */
using ylands.gui;

namespace ylands.cc {
    class SetAllHPToDefault : ConsoleCommand {
        private SetAllHPToDefault()
            : base("hptodefault", "set hp of all entities to their defaults") {
        }

        public override void Process(ConsoleCommand.ExecutionContext context) {
            foreach (var ent in g.World._entities.Values) {
                ent._SetProperty(0, ent.Prototype.MaxHP);
                ent._SetProperty(1, ent.Prototype.MaxHP);
            }
        }
    }
}
