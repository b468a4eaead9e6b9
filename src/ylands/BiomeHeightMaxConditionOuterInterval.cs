/*
 * Accepts a biome piece whose heightMax is at or below m_value1 or at or above m_value2; with 0
 * and 50, heightMax 50 passes.
 */
namespace ylands
{
	internal class BiomeHeightMaxConditionOuterInterval : BiomeConditionImpl
	{
		public BiomeHeightMaxConditionOuterInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return (biomePiece.heightMax <= m_value1 || biomePiece.heightMax >= m_value2);
		}
	}
}
