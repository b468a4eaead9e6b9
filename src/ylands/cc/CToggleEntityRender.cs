/*
 * Console command ter that alternates between hiding every MeshRenderer under active entity
 * scripts and showing again exactly the renderers it hid; the input is ignored.
 */
using System.Collections.Generic;
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    class CToggleEntityRender : ConsoleCommand {
        /// <summary>
        /// Both fields live on the command instance, so the toggle state and the list persist
        /// between calls.
        /// </summary>
        private bool bCurrentlyEnabled = true;
        private List<Renderer> _disabled = new List<Renderer>();

        private CToggleEntityRender()
            : base("ter", "switch entity render") {
        }

        public override void Process(ConsoleCommand.ExecutionContext context) {
            if (bCurrentlyEnabled) {
                foreach (var ent in Object.FindObjectsOfType<CEntityScript>()) {
                    if (ent.isActiveAndEnabled) {
                        foreach (var mesh in ent.GetComponentsInChildren<MeshRenderer>()) {
                            mesh.enabled = false;
                            _disabled.Add(mesh);
                        }
                    }
                }
                bCurrentlyEnabled = false;
            } else {
                foreach (var mesh in _disabled) {
                    // Skips renderers that were destroyed after being hidden.
                    if (mesh) {
                        mesh.enabled = true;
                    }
                }
                _disabled.Clear();
                bCurrentlyEnabled = true;
            }

        }
    }
}
