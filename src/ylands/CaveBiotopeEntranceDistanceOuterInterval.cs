/*
 * Accepts a cave piece whose distanceToCaveEntrance is at or below m_value1 or at or above
 * m_value2; with 10 and 30, distance 20 fails.
 */
namespace ylands
{
	internal class CaveBiotopeEntranceDistanceOuterInterval : BiomeConditionImpl
	{
		public CaveBiotopeEntranceDistanceOuterInterval(float value1, float value2) : base(value1, value2) { }
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			// The piece must be a CaveBiomePiece: otherwise the as-cast gives null and the field
			// read below throws.
			var caveBiomePiece = biomePiece as CaveBiomePiece;
			return (caveBiomePiece.distanceToCaveEntrance <= m_value1 || caveBiomePiece.distanceToCaveEntrance >= m_value2);
		}
	}
}
