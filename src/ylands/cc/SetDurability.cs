/*
 * Console command itemdur that sets the active item's durability to the parsed integer and prints
 * the value read back. With no active item nothing happens, and Int32.Parse throws on non-numeric
 * input.
 */
using System;
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    class SetDurability : ConsoleCommand {
        SetDurability() : base("itemdur", "set new durability to active item") {
        }

        public override void Process(ConsoleCommand.ExecutionContext context) {
            var player = context.Instigator;
            if (player.ActiveItem != null) {
                player.ActiveItem.Durability = Int32.Parse(context.Input);
                context.SystemMessage("New durability: " + player.ActiveItem.Durability);
            }
        }
    }
}
