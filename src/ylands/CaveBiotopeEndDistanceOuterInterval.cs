/*
 * Accepts a cave piece whose distanceToCaveEnd is at or below m_value1 or at or above m_value2;
 * with 0 and 5, distance 2 fails.
 */
namespace ylands
{
	internal class CaveBiotopeEndDistanceOuterInterval : BiomeConditionImpl
	{
		public CaveBiotopeEndDistanceOuterInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			// The piece must be a CaveBiomePiece: otherwise the as-cast gives null and the field
			// read below throws.
			var caveBiomePiece = biomePiece as CaveBiomePiece;
			return (caveBiomePiece.distanceToCaveEnd <= m_value1 || caveBiomePiece.distanceToCaveEnd >= m_value2);
		}
	}
}
