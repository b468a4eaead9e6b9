/*
 * Accepts a biome piece whose steepness lies between m_value1 and m_value2 inclusive; with 0.2 and
 * 0.5, steepness 0.5 passes.
 */
namespace ylands
{
	internal class BiomeSteepnessConditionInnerInterval : BiomeConditionImpl
	{
		public BiomeSteepnessConditionInnerInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return (biomePiece.steepness >= m_value1 && biomePiece.steepness <= m_value2);
		}
	}
}
