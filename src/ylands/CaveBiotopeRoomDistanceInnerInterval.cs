namespace ylands
{
    /// <summary>
    /// Je fulfilled když distanceToCaveRoom je v intervalu hodnot.
    /// </summary>
    class CaveBiotopeRoomDistanceInnerInterval : BiomeConditionImpl
    {
        public CaveBiotopeRoomDistanceInnerInterval(float value1, float value2) : base(value1, value2)
        { }

        public override bool IsFulfilled(BiomePiece biomePiece)
        {
            var cav = biomePiece as CaveBiomePiece;
            // Both ends are inclusive: with 2 and 5, distances 2 and 5 pass. Expects a
            // CaveBiomePiece.
            return cav.distanceToCaveRoom >= m_value1 && cav.distanceToCaveRoom <= m_value2;
        }
    }
}
