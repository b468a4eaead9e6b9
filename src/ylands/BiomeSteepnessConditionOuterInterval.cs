/*
 * Accepts a biome piece whose steepness is at or below m_value1 or at or above m_value2; with 0.2
 * and 0.5, steepness 0.3 fails.
 */
namespace ylands
{
	internal class BiomeSteepnessConditionOuterInterval : BiomeConditionImpl
	{
		public BiomeSteepnessConditionOuterInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return (biomePiece.steepness <= m_value1 || biomePiece.steepness >= m_value2);
		}
	}
}
