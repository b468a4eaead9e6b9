/*
 * A slot sanitizer that destroys the assigned Target object, if one is set, when SanitizeSelf
 * runs.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ylands.gui {
    public class GoSlotDestroyTarget : YGuiSlotGoSanitizer {
        [FormerlySerializedAs("Particles")]
        public Object Target;
        
        public override void SanitizeSelf() {
            if (Target) {
                Destroy(Target);
            }
        }
    }
}
