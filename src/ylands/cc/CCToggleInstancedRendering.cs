/*
 * Console command tir that switches one of five known materials between its shader and the
 * matching _Instanced variant, then reports the new shader name or a warning.
 */
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    class CCToggleInstancedRendering : ConsoleCommand {
        CCToggleInstancedRendering() : base("tir", "toggle instanced rendering") {
        }

        public override void Process(ExecutionContext context) {
            // int.Parse throws on non-numeric input. Numbers other than 0 to 4 leave the material
            // name empty, and that name still goes to the load.
            var choice = int.Parse(context.Input);

            var materialName = string.Empty;
            if (choice == 0) {
                materialName = "Materials/FlatShadedEntity";
            }
            else if (choice == 1) {
                materialName = "Materials/DefaultVegetation";
            }
            else if (choice == 2) {
                materialName = "Materials/DefaultVegetationSimple";
            }
            else if (choice == 3) {
                materialName = "Materials/FlatShadedVegetation";
            }
            else if (choice == 4) {
                materialName = "Materials/FlatShadedVegetationSimple";
            }
            Material material = Base.Assets.AssetManager.Instance.Load<Material>(materialName);
            if (material) {
                var shader = material.shader;
                // Swaps by name suffix, so running the command twice with the same number restores
                // the first shader: Foo becomes Foo_Instanced, and Foo_Instanced becomes Foo.
                if (shader.name.EndsWith("_Instanced")) {
                    shader = Shader.Find(shader.name.Substring(0, shader.name.Length - "_Instanced".Length));
                }
                else {
                    shader = Shader.Find(shader.name + "_Instanced");
                }

                if (shader != null) {
                    material.shader = shader;
                    context.SystemMessage(shader.name);
                }
                else {
                    // The material keeps its current shader when the counterpart is not found.
                    context.WarningMessage("cant find shader" + material.shader.name);
                }
            }
            else {
                context.WarningMessage("cant find material " + materialName);
            }
        }
    }
}
