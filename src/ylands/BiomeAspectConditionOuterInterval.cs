/*
 * Accepts a biome piece whose aspect is at or below m_value1 or at or above m_value2, so both
 * bounds themselves pass.
 */
namespace ylands
{
	internal class BiomeAspectConditionOuterInterval : BiomeConditionImpl
	{
		public BiomeAspectConditionOuterInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			// With bounds 10 and 20, an aspect of 15 fails.
			return (biomePiece.aspect <= m_value1 || biomePiece.aspect >= m_value2);
		}
	}
}
