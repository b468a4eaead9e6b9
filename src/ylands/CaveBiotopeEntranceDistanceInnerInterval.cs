/*
 * Accepts a cave piece whose distanceToCaveEntrance lies between m_value1 and m_value2 inclusive;
 * with 10 and 30, distance 30 passes and 31 fails.
 */
namespace ylands
{
	internal class CaveBiotopeEntranceDistanceInnerInterval : BiomeConditionImpl
	{
		public CaveBiotopeEntranceDistanceInnerInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			// The piece must be a CaveBiomePiece: otherwise the as-cast gives null and the field
			// read below throws.
			var caveBiomePiece = biomePiece as CaveBiomePiece;
			return (caveBiomePiece.distanceToCaveEntrance >= m_value1 && caveBiomePiece.distanceToCaveEntrance <= m_value2);
		}
	}
}
