namespace ylands
{
    /// <summary>
    /// Je fulfilled když je nejmenší Bounds křivka mimo interval
    /// </summary>
    class CaveBiotopeSmallestRadiusOuterInterval : BiomeConditionImpl
    {
        public CaveBiotopeSmallestRadiusOuterInterval(float value1, float value2) : base(value1, value2)
        { }

        public override bool IsFulfilled(BiomePiece biomePiece)
        {
            var cav = biomePiece as CaveBiomePiece;
            // Ends count as outside too, so a radius equal to either bound also fulfills the inner
            // condition.
            return cav.smallestRadius <= m_value1 || cav.smallestRadius >= m_value2;
        }
    }
}
