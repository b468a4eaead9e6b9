namespace ylands.gui
{
    /// <summary>
    /// Biome areas the yland creator starts from, by their definition id.
    /// </summary>
    public enum BaseLocationType
    {
        /// <summary>
        /// The creator's first choice: the biome area that ships as the default (id 1).
        /// </summary>
        Hills = 1
    }
}
