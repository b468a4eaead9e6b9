/*
 * Gives a voxel a colour from two noise fields. One field blends between Color1 and Color2. A
 * second, at VeinScale, replaces part of that colour with the Vein colour wherever it exceeds
 * VeinTreshold.
 */
using System;
using UnityEngine;
using TerrainEngine;

namespace ylands
{
    [Serializable]
    [DataVersion(0)]
    internal class VeinColorData : VoxelColorData
    {
        public float ColorScale = 0.1f;
        public Color Color1 = Color.magenta;
        public Color Color2 = Color.cyan;

        public float VeinTreshold = 0.5f;
        public float VeinScale = 0.1f;
        public Color Vein = Color.black;

        public Color Generate(float vx, float vy, float vz)
        {
            float Helper = PerlinSimplexNoise.noise(vx * ColorScale, vy * ColorScale, vz * ColorScale);

            float Vein = PerlinSimplexNoise.noise(vx * VeinScale, vy * VeinScale, vz * VeinScale);

            Color Col = Color.Lerp(Color1, Color2, (Helper + 1.0f) * 0.5f);
            if (Vein > VeinTreshold)
            {
                // The local Vein noise value shadows the colour field, hence this.Vein. Above the
                // default 0.5 threshold the weight is over 0.75; noise 0.6 gives 0.8.
                return Color.Lerp(Col, this.Vein, (Vein + 1.0f) * 0.5f);
            }
            else
            {
                return Col;
            }
        }
    }
}
