namespace ylands
{
    /// <summary>
    /// Mode of placing objects.
    /// </summary>
    public enum PlacingMode : byte
    {
        /// <summary>
        /// Placement modes, stored in a byte.
        /// </summary>
        Grid,
        Free,
        FreeWithFall
    }
}
