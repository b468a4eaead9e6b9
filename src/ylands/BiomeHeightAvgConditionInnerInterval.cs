/*
 * Accepts a biome piece whose heightAvg lies between m_value1 and m_value2 inclusive; with 5 and
 * 8, heightAvg 8 passes and 8.1 fails.
 */
namespace ylands
{
	internal class BiomeHeightAvgConditionInnerInterval : BiomeConditionImpl
	{
		public BiomeHeightAvgConditionInnerInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return (biomePiece.heightAvg >= m_value1 && biomePiece.heightAvg <= m_value2);
		}
	}
}
