namespace ylands
{
    /// <summary>
    /// Defines argument what the type of pure vector object is.
    /// </summary>
    public enum Vector3Type
    {
        /// <summary>
        /// Represents scene position. No additional rule.
        /// </summary>
        Position,

        /// <summary>
        /// Represents euler angles normalized to 0 - 360 degrees.
        /// </summary>
        Rotation,

        /// <summary>
        /// Represents the dimension (positive) values of object.
        /// </summary>
        Dimension,
        /// <summary>
        /// Represents the offset.
        /// </summary>
        Offset
    }
}
