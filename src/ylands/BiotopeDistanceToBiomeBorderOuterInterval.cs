/*
 * Accepts a biome piece whose distanceToBiomeBorder is at or below m_value1 or at or above
 * m_value2; with 3 and 10, distance 5 fails.
 */
namespace ylands
{
	internal class BiotopeDistanceToBiomeBorderOuterInterval : BiomeConditionImpl
	{
		public BiotopeDistanceToBiomeBorderOuterInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return (biomePiece.distanceToBiomeBorder <= m_value1 || biomePiece.distanceToBiomeBorder >= m_value2);
		}
	}
}
