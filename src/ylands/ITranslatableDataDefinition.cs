namespace ylands
{
    /// <summary>
    /// Provides and intereface for definition with localizable values.
    ///
    /// Values has to be added to Unity localize asset file.
    /// </summary>
    public interface ITranslatableDataDefinition
    {
        /// <summary>
        /// Gets the translatable string count.
        /// </summary>
        int GetTranslatableStringCount();

        /// <summary>
        /// Gets the translatable string.
        /// </summary>
        /// <param name="stringID">The string identifier.</param>
        string GetTranslatableString(int stringID);

        /// <summary>
        /// Gets the translatable identifier.
        /// </summary>
        /// <param name="stringID">The string identifier.</param>
        string GetTranslatableID(int stringID);
    }

}
