/*
 * Accepts a biome piece whose heightMax lies between m_value1 and m_value2 inclusive; a NaN
 * heightMax fails both comparisons and is rejected.
 */
namespace ylands
{
	internal class BiomeHeightMaxConditionInnerInterval : BiomeConditionImpl
	{
		public BiomeHeightMaxConditionInnerInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return (biomePiece.heightMax >= m_value1 && biomePiece.heightMax <= m_value2);
		}
	}
}
