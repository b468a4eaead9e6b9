namespace ylands
{
    /// <summary>
    /// Influences costs for performing item actions (use, throw, melee attack etc.)
    /// </summary>
    public enum ItemActionUseCostType : ushort
    {
        /// <summary>
        /// No loss
        /// </summary>
        NONE=0,

        /// <summary>
        /// Consumption, eg. eating food, throwing item away.
        /// </summary>
        CONSUME=1,

        /// <summary>
        /// Loss of durability (melee, ...)
        /// </summary>
        DURABILITY_LOSS=2,

        /// <summary>
        /// Loss of battery charge (shooting gun, ...)
        /// </summary>
        CHARGE_LOSS=3,
    }
}
