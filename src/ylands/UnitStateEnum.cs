namespace ylands
{
    /// <summary>
    /// Enumeration for all units states.
    /// </summary>
    public enum UnitStateEnum
    {
        /// <summary>
        /// Unlike YUnitState, this list has a single WARMTH in place of hypothermia and overheat.
        /// </summary>
        BODY_HP = 0,
        HUNGER,
        THIRST,
        DIGESTION,
        WARMTH
    }
}
