/*
 * Holds the output of map generation: the area figures, preview texture pixels and size, biome
 * export data and sea block bounds.
 */
using LibNoise;

using UnityEngine;

namespace ylands
{
    public class MapGenerationResult
    {
        public double area;
        public double areaWithWater;
        public Color32[] mapTextureColors;
        public int imageWidth;
        public int imageHeight;
        public BiomeGenerator.ExportData biomeExportData;
        public VectorI4 seaBlockBounds;

        /// <summary>
        /// For example, an areaWithWater of 4,000,000 gives a mapLen of 2.
        /// </summary>
        public float mapLen { get { return Mathf.Sqrt((float)(areaWithWater / 1e6)); } }
    }
}
