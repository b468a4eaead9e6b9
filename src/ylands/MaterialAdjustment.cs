using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// A table of shader swaps: a material whose shader is listed gets the listed replacement and
    /// then the adjustment given with it.
    /// </summary>
    public class MaterialAdjustment
    {
        struct Replacement
        {
            public string ShaderName;
            public Action<Material> Adjustment;
        }

        readonly Dictionary<string, Replacement> _replacements = new Dictionary<string, Replacement>();

        /// <summary>
        /// Materials with the shader named from will get the shader named to; adjustment, when
        /// not null, then sets whatever else the new shader needs.
        /// </summary>
        public void ReplaceShader(string from, string to, Action<Material> adjustment)
        {
            _replacements[from] = new Replacement { ShaderName = to, Adjustment = adjustment };
        }

        /// <summary>
        /// Applies the replacement listed for the material's shader. False when none is listed.
        /// </summary>
        public bool Adjust(Material material)
        {
            Replacement replacement;
            if (material.shader == null || !_replacements.TryGetValue(material.shader.name, out replacement))
            {
                return false;
            }

            // The same shader on both sides keeps the material's shader and only adjusts it.
            if (replacement.ShaderName != material.shader.name)
            {
                material.shader = Shader.Find(replacement.ShaderName);
            }
            if (replacement.Adjustment != null)
            {
                replacement.Adjustment(material);
            }
            return true;
        }
    }
}
