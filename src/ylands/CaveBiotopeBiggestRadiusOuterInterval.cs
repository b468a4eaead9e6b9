/*
 * Accepts a cave piece whose biggestRadius is at or below m_value1 or at or above m_value2.
 */
namespace ylands
{
	internal class CaveBiotopeBiggestRadiusOuterInterval : BiomeConditionImpl
	{
		public CaveBiotopeBiggestRadiusOuterInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			// The piece must be a CaveBiomePiece: otherwise the as-cast gives null and the field
			// read below throws.
			var caveBiomePiece = biomePiece as CaveBiomePiece;
			return (caveBiomePiece.biggestRadius <= m_value1 || caveBiomePiece.biggestRadius >= m_value2);
		}
	}
}
