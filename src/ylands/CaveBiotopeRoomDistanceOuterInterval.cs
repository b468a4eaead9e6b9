namespace ylands
{
    /// <summary>
    /// Je fulfilled když distanceToCaveRoom je mimo interval hodnot.
    /// </summary>
    class CaveBiotopeRoomDistanceOuterInterval : BiomeConditionImpl
    {
        public CaveBiotopeRoomDistanceOuterInterval(float value1, float value2) : base(value1, value2)
        { }

        public override bool IsFulfilled(BiomePiece biomePiece)
        {
            var cav = biomePiece as CaveBiomePiece;
            // Ends count as outside too: with 2 and 5, distance 5 also fulfills the inner
            // condition.
            return cav.distanceToCaveRoom <= m_value1 || cav.distanceToCaveRoom >= m_value2;
        }
    }
}
