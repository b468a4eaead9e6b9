/*
 * Accepts a biome piece whose distanceToBiomeBorder lies between m_value1 and m_value2 inclusive;
 * with 3 and 10, a distance of 3 passes.
 */
namespace ylands
{
	internal class BiotopeDistanceToBiomeBorderInnerInterval : BiomeConditionImpl
	{
		public BiotopeDistanceToBiomeBorderInnerInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return (biomePiece.distanceToBiomeBorder >= m_value1 && biomePiece.distanceToBiomeBorder <= m_value2);
		}
	}
}
