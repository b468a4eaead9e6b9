namespace ylands
{
    /// <summary>
    /// Delegate for replacing entity with another one, which will be specified storage.
    /// </summary>
    /// <param name="toReplace">Entity to be replaced.</param>
    /// <returns>Return true if the replacement is done. Return false if no replacement is provided.</returns>
    public delegate bool ReplaceStoredEntityDelegate(Entity toReplace);
}
