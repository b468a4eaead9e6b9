/*
 * Console command setmparea that overrides the yland's multiplayer area with a centre and a half
 * extent, or prints the usage on bad input.
 */
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    internal class Edit_SetMpArea : ConsoleCommand {
        Edit_SetMpArea() : base("setmparea", "Set multiplayer area of the yland") {
        }

        public override void Process(ConsoleCommand.ExecutionContext context) {
            var bits = context.Input.Split();
            var area = new YlandSettings.MpArea();
            // Needs exactly four integers with a positive half extent. TryParse writes straight
            // into the struct's fields, and the partly filled area is discarded on any failure.
            // Example: 0 10 0 4 sets a half extent of 4 centred at [0, 10, 0].
            if (bits.Length == 4
                && int.TryParse(bits[0], out area.Center.x)
                && int.TryParse(bits[1], out area.Center.y)
                && int.TryParse(bits[2], out area.Center.z)
                && int.TryParse(bits[3], out area.GridHalf)
                && area.GridHalf > 0) {
                ylands.g.GameState.Settings.MpAreaOverride = area;
                context.SystemMessage(
                    "Yland MpArea set to {0} blocks centered at [{1}, {2}, {3}]",
                    area.GridHalf, area.Center.x, area.Center.y, area.Center.z);
            }
            else {
                PrintUsage(context);
            }
        }

        private void PrintUsage(ConsoleCommand.ExecutionContext context) {
            context.WarningMessage(
                "usage: /setmparea centerX centerY centerZ halfExtent");
        }
    }
}
