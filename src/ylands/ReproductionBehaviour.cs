using ylands.persistence;

namespace ylands
{
    /// <summary>
    /// Reproduction data which defines some limiting properties for the reproduction behaviour.
    /// </summary>
    [DataVersion(0)]
    public struct ReproductionBehaviour
    {
        /// <summary>
        /// Entities count barrier for overpopulation.
        /// </summary>
        public int OverpopulationBarrier;

        /// <summary>
        /// Overall probability for reproduction.
        /// </summary>
        public float ReproductionProbability;
    }
}
