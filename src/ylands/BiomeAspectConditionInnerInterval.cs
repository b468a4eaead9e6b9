/*
 * Accepts a biome piece whose aspect lies between m_value1 and m_value2, both ends included; with
 * 10 and 20, an aspect of 20 passes.
 */
namespace ylands
{
	internal class BiomeAspectConditionInnerInterval : BiomeConditionImpl
	{
		public BiomeAspectConditionInnerInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return ( biomePiece.aspect >= m_value1 && biomePiece.aspect <= m_value2);
		}
	}
}
