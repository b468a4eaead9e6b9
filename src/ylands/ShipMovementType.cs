namespace ylands
{
    public enum ShipMovementType
    {
        /// <summary>
        /// The range starts at 1, so _COUNT is 4 and 0 is not a valid value.
        /// </summary>
        _BEGIN = 1,
        ASTERN = 1, // Backward movement command
        NOT_MOVING = 2, // No movement
        HALF_AHEAD = 3, // Half-speed forward movement command
        FULL_AHEAD = 4, // Forward movement command
        _END = 5,
        _COUNT = _END - _BEGIN
    }
}
