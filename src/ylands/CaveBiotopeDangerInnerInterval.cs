/*
 * Accepts a cave piece whose danger lies between m_value1 and m_value2 inclusive; with 0 and 0.5,
 * danger 0.5 passes.
 */
namespace ylands
{
	internal class CaveBiotopeDangerInnerInterval : BiomeConditionImpl
	{
		public CaveBiotopeDangerInnerInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			// The piece must be a CaveBiomePiece: otherwise the as-cast gives null and reading
			// danger throws.
			var caveBiomePiece = biomePiece as CaveBiomePiece;
			return (caveBiomePiece.danger >= m_value1 && caveBiomePiece.danger <= m_value2);
		}
	}
}
