/*
 * Console command grh that takes x and z as two whitespace-separated numbers and prints the
 * heightmap generator's real height at that point; input that is not two numbers throws.
 */
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    class GetRealHeight : ConsoleCommand {
        private GetRealHeight()
            : base("grh", "get real height") {
        }

        public override void Process(ConsoleCommand.ExecutionContext context) {
            var bits = context.Input.Split();

            float x = float.Parse(bits[0]);
            float z = float.Parse(bits[1]);

            float height = PersistentBiomeData._hmGen.GetRealHeight(x, z);

            context.SystemMessage(height.ToString());
        }
    }
}
