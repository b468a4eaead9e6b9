/*
 * Accepts a cave piece whose biggestRadius lies between m_value1 and m_value2 inclusive; with 1
 * and 4, radius 4 passes.
 */
namespace ylands
{
	internal class CaveBiotopeBiggestRadiusInnerInterval : BiomeConditionImpl
	{
		public CaveBiotopeBiggestRadiusInnerInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			// The piece must be a CaveBiomePiece: otherwise the as-cast gives null and the field
			// read below throws.
			var caveBiomePiece = biomePiece as CaveBiomePiece;
			return (caveBiomePiece.biggestRadius >= m_value1 && caveBiomePiece.biggestRadius <= m_value2);
		}
	}
}
