/*
 * Holds the colour and scale settings for a ground biome and computes a colour for a voxel
 * position and surface normal. BaseColor samples three noise fields at the position, each scaled
 * by its own setting. It blends the two ground colours, then adds ground cover above a threshold,
 * then blends toward a noisy steepness colour weighted by the normal. BaseColorSimplified repeats
 * only the steepness step, on fixed midpoint colours. The instance fields hold the settings both
 * methods read.
 */
using System;
using System.Linq;
using UnityEngine;

using TerrainEngine;

namespace ylands
{
    /// <summary>
    /// This script is common for Ground biome layer
    /// </summary>
    [Serializable]
    [DataVersion(0)]
    public class BiomeColors : VoxelColorData
    {
        #region Static Methods

        public static Color BaseColor(float vx, float vy, float vz, Vector3 Normal, BiomeColors biomeColors)
        {
            float Helper = PerlinSimplexNoise.noise(vx * biomeColors.GroundScale, vy * biomeColors.GroundScale, vz * biomeColors.GroundScale);
            float Helper2 = PerlinSimplexNoise.noise(vx * biomeColors.GroundCoverScale, vy * biomeColors.GroundCoverScale, vz * biomeColors.GroundCoverScale);

            float Helper3 = PerlinSimplexNoise.noise(vx * biomeColors.SteepnessScale, vy * biomeColors.SteepnessScale, vz * biomeColors.SteepnessScale);

            Color Col = Color.magenta;

            // (Helper + 1) × 0.5 maps a noise value of -1..1 to 0..1; for example, 0.2 gives 0.6.
            Col = Color.Lerp(biomeColors.GroundA, biomeColors.GroundB, (Helper + 1.0f) * 0.5f);

            if (Helper2 > biomeColors.MinGroundCover)
            {
                // Cover applies only above MinGroundCover. With the default 0.4, Helper2 0.5 gives
                // a weight of 0.83, and 0.7 gives 1.17, which Color.Lerp clamps to 1.
                Col = Color.Lerp(Col, biomeColors.GroundABCover, Helper2 / (1f - biomeColors.MinGroundCover));
            }

            Color SteepCol = Color.Lerp(biomeColors.SteepnessA, biomeColors.SteepnessB, ((Helper3 + 1f) * .5f));

            // The weight is the larger of Normal.x and Normal.z, doubled, times
            // SteepnessNormalPower. Normal.x 0.3 with power 1 gives 0.6. Negative components clamp
            // to 0, so slopes facing -x or -z alone get no steep colour.
            Col = Color.Lerp(Col, SteepCol, Mathf.Max(Normal.x, Normal.z) / 0.5f * biomeColors.SteepnessNormalPower);

            return Col;
        }

        /// <summary>
        /// The position arguments are ignored; only the normal changes the result.
        /// </summary>
        private static Color BaseColorSimplified(float vx, float vy, float vz, Vector3 Normal, BiomeColors biomeColors)
        {
            Color Col = Color.Lerp(biomeColors.GroundA, biomeColors.GroundB, 0.5f);
            Color SteepCol = Color.Lerp(biomeColors.SteepnessA, biomeColors.SteepnessB, 0.5f);

            Col = Color.Lerp(Col, SteepCol, Mathf.Max(Normal.x, Normal.z) / 0.5f * biomeColors.SteepnessNormalPower);

            return Col;
        }
        #endregion


        public Color GroundA = Color.magenta;
        public Color GroundB = Color.magenta;
        public Color GroundABCover = Color.magenta;

        public Color SteepnessA = Color.cyan;
        public Color SteepnessB = Color.cyan;

        [HideInEditor, HideInInspector]
        public Int32 _runtimeInstanceId = -1;
        [HideInEditor, HideInInspector]
        public AssetID Id = new AssetID(-1);

        public float GroundScale = 0.1f;
        public float GroundCoverScale = 0.1f;
        public float MinGroundCover = 0.4f;
        public float SteepnessScale = 0.1f;
        public float SteepnessNormalPower = 1f;
    }
}
