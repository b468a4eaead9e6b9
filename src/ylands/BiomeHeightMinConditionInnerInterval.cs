/*
 * Accepts a biome piece whose heightMin lies between m_value1 and m_value2 inclusive; with 2 and
 * 6, heightMin 2 passes and 1.9 fails.
 */
namespace ylands
{
	internal class BiomeHeightMinConditionInnerInterval : BiomeConditionImpl
	{
		public BiomeHeightMinConditionInnerInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return (biomePiece.heightMin >= m_value1 && biomePiece.heightMin <= m_value2);
		}
	}
}
