/*
 * Biome condition that holds when a cave piece's smallest radius exactly equals the configured
 * value.
 */
using UnityEngine;

namespace ylands
{
    internal class CaveBiotopeSmallestRadiusEqual : BiomeConditionImpl
    {
        public CaveBiotopeSmallestRadiusEqual(float value1) : base(value1, value1)
        {
        }

        public override bool IsFulfilled(BiomePiece biomePiece)
        {
            var cave = biomePiece as CaveBiomePiece;
            return cave.smallestRadius == m_value1;
        }
    }
}
