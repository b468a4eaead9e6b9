/*
 * Accepts a biome piece whose aspectOrientation lies outside the open range between m_value1 and
 * m_value2; values equal to either bound pass.
 */
namespace ylands
{
	internal class BiomeAspectOrientationConditionOuterInterval : BiomeConditionImpl
	{
		public BiomeAspectOrientationConditionOuterInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			// If m_value1 is at least m_value2, every non-NaN value satisfies one side and passes.
			return (biomePiece.aspectOrientation <= m_value1 || biomePiece.aspectOrientation >= m_value2);
		}
	}
}
