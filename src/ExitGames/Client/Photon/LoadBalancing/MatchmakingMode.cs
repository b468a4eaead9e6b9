namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>Set options for join, create and join random (as OperationCode)</summary>
    public enum MatchmakingMode : byte
    {
        /// <summary>
        /// Default option: Fills up a room (oldest first) to get players together as quickly as possible.
        /// </summary>
        FillRoom, 

        /// <summary>
        /// Finds an existing room with the same properties but distributes players across all available rooms. This can be used to create level-playing field (fairness) for games where matches start soon after the room opens.
        /// </summary>
        SerialMatching,

        /// <summary>
        /// This option brings "the crowd" to the room and is especially helpful for events or Follow-Friends. The matchmaking is based on a simple rule: Fill the current room no matter what. Accommodate as many room-seeking clients as possible. Unlike other modes, RandomMatching creates a new room at once if all existing rooms are full. It starts new rooms when needed - not when the game starts.
        /// </summary>
        RandomMatching
    }
}
