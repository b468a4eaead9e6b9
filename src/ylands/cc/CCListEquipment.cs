/*
 * Console command le that prints the issuing player's active item and the items in the head, body,
 * legs, feet and back slots, each with its name, uid and durability.
 */
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    class CCListEquipment : ConsoleCommand {
        CCListEquipment() : base("le", "list equipment") {
        }

        /// <summary>
        /// Empty slots print nothing, so the output has between zero and six lines.
        /// </summary>
        void ReportItem(string type, ExecutionContext c, Item item) {
            if (item != null) {
                c.SystemMessage("{0}: {1} uid={2} hp={3}", type,
                    item.Name, item.Uid, item.Durability);
            }
        }

        public override void Process(ExecutionContext c) {
            ReportItem("active", c, c.Instigator.ActiveItem);
            ReportItem("head", c, c.Instigator.GetEquippedItem(EquipmentSlot.HEAD));
            ReportItem("body", c, c.Instigator.GetEquippedItem(EquipmentSlot.BODY));
            ReportItem("legs", c, c.Instigator.GetEquippedItem(EquipmentSlot.LEGS));
            ReportItem("feet", c, c.Instigator.GetEquippedItem(EquipmentSlot.FEET));
            ReportItem("back", c, c.Instigator.GetEquippedItem(EquipmentSlot.BACK));
        }
    }
}
