/*
 * Console command sca that sets a bool, float or integer parameter, or fires a trigger, on the
 * issuing player's character animator. Any input it cannot use falls through to the usage warning.
 */
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    class SetCharacterAnimatorBool : ConsoleCommand {
        public SetCharacterAnimatorBool() : base("sca",
            "Set character animator bool/trigger/float/integer") {
        }


        public override void Process(ExecutionContext context) {
            var bits = context.Input.Split();
            // Accepts three tokens for any kind, or two or more when the kind is t, since triggers
            // take no value. A first token longer than one character, an unknown letter or a
            // failed number parse reaches the usage message.
            if (bits.Length == 3 || (bits[0] == "t" && bits.Length >= 2)) {
                if (bits[0].Length == 1) {
                    switch (bits[0][0]) {
                        case 'b': {
                            // Any value other than true, in any letter case, sets false, so /sca b
                            // Jump yes sets Jump to false.
                            var value = bits[2].ToUpper().Equals("TRUE");
                            context.Instigator.Script.Animations.Animator
                                .SetBool(bits[1], value);
                            return;
                        }
                        case 't': {
                            context.Instigator.Script.Animations.Animator
                                .SetTrigger(bits[1]);
                            return;
                        }
                        case 'f': {
                            float value;
                            if (float.TryParse(bits[2], out value)) {
                                context.Instigator.Script.Animations.Animator
                                    .SetFloat(bits[1], value);
                                return;
                            }
                            break;
                        }
                        case 'i': {
                            int value;
                            if (int.TryParse(bits[2], out value)) {
                                context.Instigator.Script.Animations.Animator
                                    .SetInteger(bits[1], value);
                                return;
                            }
                            break;
                        }
                    }
                }
            }

            context.WarningMessage(
                "usage: /sca b|f|t|i parameter_name <value if not t>");
        }
    }
}
