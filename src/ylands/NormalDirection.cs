namespace ylands
{
    /// <summary>
    /// Direction of a normal.
    /// </summary>
    public enum NormalDirection
    {
        /// <summary>
        /// Six axis-aligned normal directions.
        /// </summary>
        Up,
        Down,
        Left,
        Right,
        Back,
        Forward
    }
}
