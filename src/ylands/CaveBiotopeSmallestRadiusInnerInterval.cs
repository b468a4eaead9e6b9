namespace ylands
{
    /// <summary>
    /// Je fulfilled když je nejmenší Bounds křivka v daném intervalu
    /// </summary>
    class CaveBiotopeSmallestRadiusInnerInterval : BiomeConditionImpl
    {
        public CaveBiotopeSmallestRadiusInnerInterval(float value1, float value2) : base(value1, value2)
        { }

        public override bool IsFulfilled(BiomePiece biomePiece)
        {
            var cav = biomePiece as CaveBiomePiece;
            // Both ends are inclusive: with 0.5 and 3, radii 0.5 and 3 pass. Expects a
            // CaveBiomePiece.
            return cav.smallestRadius >= m_value1 && cav.smallestRadius <= m_value2;
        }
    }
}
