/*
 * Accepts a cave piece whose distanceToCaveEnd lies between m_value1 and m_value2 inclusive; with
 * 0 and 5, distance 5 passes.
 */
namespace ylands
{
	internal class CaveBiotopeEndDistanceInnerInterval : BiomeConditionImpl
	{
		public CaveBiotopeEndDistanceInnerInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			// The piece must be a CaveBiomePiece: otherwise the as-cast gives null and the field
			// read below throws.
			var caveBiomePiece = biomePiece as CaveBiomePiece;
			return (caveBiomePiece.distanceToCaveEnd >= m_value1 && caveBiomePiece.distanceToCaveEnd <= m_value2);
		}
	}
}
