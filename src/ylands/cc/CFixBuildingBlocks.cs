/*
 * Console command fixbbs that walks every world entity. For each one tagged as building material
 * that has an Item module, it clears the pick-up flag and sets the flag that rejects in-world
 * stacking.
 */
using System.Linq;
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    class CFixBuildingBlocks : ConsoleCommand {
        CFixBuildingBlocks() : base("fixbbs", "Fix building blocks") {
        }

        public override void Process(ConsoleCommand.ExecutionContext context) {
            foreach (var ent in g.World._entities.Values) {
                if (ent.Prototype.Class.Contains(KnownTags.BuildingMaterials)) {
                    var item = ent.GetModule<Item>();
                    if (item != null) {
                        item.SetFlags(ItemFlags.CanPickup, false);
                        item.SetFlags(ItemFlags.RejectsInWorldStacking, true);
                    }
                }
            }
        }
    }
}
