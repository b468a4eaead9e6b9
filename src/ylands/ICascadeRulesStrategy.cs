using System;
using System.Collections.Generic;

namespace ylands
{
    /// <summary>
    /// Distributes biome pieces among biomes or biotopes so that the result approaches the given
    /// percentage pairs.
    /// </summary>
    public interface ICascadeRulesStrategy
    {
        /// <summary>
        /// Assigns the biomes.
        /// </summary>
        /// <param name="piecesToAssign">The pieces to assign.</param>
        /// <param name="biomePercentagePair">The biome percentage pairs to fit.</param>
        /// <param name="piecesSortedToBiomes">All sorted pieces in a biome dictionary, which are pieces already assigned.</param>
        /// <param name="random">Random instance for performing any random operation.</param>
        void AssignBiomes(List<BiomePiece> piecesToAssign, BiomePercentagePair[] biomePercentagePair, Dictionary<Biome, List<BiomePiece>> piecesSortedToBiomes, FastRandom random);

        /// <summary>
        /// Assigns the biotopes.
        /// </summary>
        /// <param name="piecesToAssign">The pieces to assign.</param>
        /// <param name="biotopePercentagePair">The biotope percentage pairs to fit.</param>
        /// <param name="random">Random instance for performing any random operation.</param>
        void AssignBiotopes(List<BiomePiece> piecesToAssign, BiotopePercentagePair[] biotopePercentagePair, FastRandom random);
    }
}
