namespace ylands.scripts
{
    /// <summary>
    /// Defines user variable type.
    /// </summary>
    public enum UserVariableType
    {
        /// <summary>
        /// Bool
        /// </summary>
        Bool,

        /// <summary>
        /// Int (int32)
        /// </summary>
        Int,

        /// <summary>
        /// Float (float32)
        /// </summary>
        Float
    }
}
