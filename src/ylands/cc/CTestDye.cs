/*
 * Console command testdye that finds two of the local player's items by name fragment and fires
 * CmdDyeObject with the first as the item and the second as the dye. Fewer than two tokens prints
 * the usage.
 */
using System.Linq;
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    class CTestDye : ConsoleCommand {
        CTestDye() : base("testdye", "test dye") {
        }

        public override void Process(ConsoleCommand.ExecutionContext context) {
            var bits = context.Input.Split();
            if (bits.Length < 2) {
                context.WarningMessage("usage: /testdye item dye");
                return;
            }

            var item1 = FindSome(bits[0]);
            var item2 = FindSome(bits[1]);
            CmdDyeObject.Fire(item1, item2);
        }

        /// <summary>
        /// Upper-cases the fragment and matches it case-sensitively against item names, in the
        /// inventory first and then in equipment slots 0 to 6. Returns null when nothing matches,
        /// and that null is passed on unchanged.
        /// </summary>
        Item FindSome(string text) {
            text = text.ToUpper();
            foreach (var item in g.Player.Inventory.AllItems) {
                if (item.Name.Contains(text)) {
                    return item;
                }
            }
            for (int i = 0; i < 7; i++) {
                var item = g.Player.GetEquippedItem((EquipmentSlot)i);
                if (item != null && item.Name.Contains(text)) {
                    return item;
                }
            }
            return null;
        }
    }
}
