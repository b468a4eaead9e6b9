/*
 * Accepts a biome piece whose orientation lies between m_value1 and m_value2 inclusive; with 90
 * and 180, orientation 135 passes.
 */
namespace ylands
{
	internal class BiomeOrientationConditionInnerInterval : BiomeConditionImpl
	{
		public BiomeOrientationConditionInnerInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return (biomePiece.orientation >= m_value1 && biomePiece.orientation <= m_value2);
		}
	}
}
