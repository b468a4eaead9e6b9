/*
 * Accepts a biome piece whose aspectOrientation lies in the closed range from m_value1 to
 * m_value2; if m_value1 exceeds m_value2, nothing passes.
 */
namespace ylands
{
	internal class BiomeAspectOrientationConditionInnerInterval : BiomeConditionImpl
	{
		public BiomeAspectOrientationConditionInnerInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return (biomePiece.aspectOrientation >= m_value1 && biomePiece.aspectOrientation <= m_value2);
		}
	}
}
