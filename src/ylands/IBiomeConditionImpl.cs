namespace ylands
{
    /// <summary>
    /// Tests one biome piece against a single condition; the strategy that combines several
    /// conditions lives in the implementations.
    /// </summary>
    public interface IBiomeConditionImpl
    {
        /// <summary>
        /// Determines whether this instance is fulfilled [with biome piece].
        /// </summary>
        /// <param name="biomePiece">The biome piece.</param>
        /// <returns>
        ///   <c>true</c> if the specified biome piece is fulfilled; otherwise, <c>false</c>.
        /// </returns>
        bool IsFulfilled(BiomePiece biomePiece);
    }
}
