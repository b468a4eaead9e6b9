using UnityEngine;

namespace ylands {
    /// <summary>
    /// Turns off shadow casting of the renderer while it is enabled.
    /// </summary>
    public class HideVisuals : MonoBehaviour {
        private Renderer _renderer;

        private void Start() {
            _renderer = GetComponent<Renderer>();
        }

        /// <summary>
        /// Applied on every render so shadows stay off even if something else turns them back on.
        /// </summary>
        void OnWillRenderObject() {
            if (_renderer.enabled) {
                _renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }
    }
}
