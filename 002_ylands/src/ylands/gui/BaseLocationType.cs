namespace ylands.gui
{
    /// <summary>
    /// Biome areas the yland creator starts from, by their definition id.
    /// </summary>
    public enum BaseLocationType
    {
        /// <summary>
        /// The temperate area of rolling hills, the creator's first choice.
        /// </summary>
        Hills = 3
    }
}
