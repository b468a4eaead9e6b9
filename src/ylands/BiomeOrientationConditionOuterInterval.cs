/*
 * Accepts a biome piece whose orientation is at or below m_value1 or at or above m_value2; with 90
 * and 180, orientation 135 fails.
 */
namespace ylands
{
	internal class BiomeOrientationConditionOuterInterval : BiomeConditionImpl
	{
		public BiomeOrientationConditionOuterInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return (biomePiece.orientation <= m_value1 || biomePiece.orientation >= m_value2);
		}
	}
}
