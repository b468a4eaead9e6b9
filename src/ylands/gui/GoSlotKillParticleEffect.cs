/*
 * A slot sanitizer that destroys the assigned ParticleSystem component, when one is set, during
 * SanitizeSelf.
 */
using UnityEngine;
namespace ylands.gui {
    public class GoSlotKillParticleEffect : YGuiSlotGoSanitizer {
        public ParticleSystem Particles;
                               
        public override void SanitizeSelf() {
            if (Particles) {
                Destroy(Particles);
            }
        }
    }
}
