/*
 * Accepts a biome piece whose heightAvg is at or below m_value1 or at or above m_value2, the
 * complement of the open interval between them.
 */
namespace ylands
{
	internal class BiomeHeightAvgConditionOuterInterval : BiomeConditionImpl
	{
		public BiomeHeightAvgConditionOuterInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return (biomePiece.heightAvg <= m_value1 || biomePiece.heightAvg >= m_value2);
		}
	}
}
