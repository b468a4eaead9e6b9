/*
 * Sanitizes a slot by disabling each listed mesh renderer, then immediately destroying its
 * MeshFilter and the renderer itself; null entries are skipped.
 */
using UnityEngine;

namespace ylands.gui {
    public class GoSlotKillMeshes : YGuiSlotGoSanitizer {
        public MeshRenderer[] MeshesToKill;

        public override void SanitizeSelf() {
            foreach (var meshRenderer in MeshesToKill) {
                if (meshRenderer) {
                    meshRenderer.enabled = false;
                    DestroyImmediate(meshRenderer.GetComponent<MeshFilter>());
                    DestroyImmediate(meshRenderer);
                }
            }
        }
    }
}
