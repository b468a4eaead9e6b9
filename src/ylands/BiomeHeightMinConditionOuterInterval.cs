/*
 * Accepts a biome piece whose heightMin is at or below m_value1 or at or above m_value2; with 2
 * and 6, heightMin 4 fails.
 */
namespace ylands
{
	internal class BiomeHeightMinConditionOuterInterval : BiomeConditionImpl
	{
		public BiomeHeightMinConditionOuterInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return (biomePiece.heightMin <= m_value1 || biomePiece.heightMin >= m_value2);
		}
	}
}
