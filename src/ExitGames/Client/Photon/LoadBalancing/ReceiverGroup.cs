namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>
    /// Implicit values are Others 0, All 1 and MasterClient 2; reordering changes who receives a
    /// given number.
    /// </summary>
    public enum ReceiverGroup : byte
    {
        /// <summary>
        /// All players in the same room as sender (except sender) receive.
        /// </summary>
        Others,

        /// <summary>
        /// All players in the same room as sender (including sender) receive.
        /// </summary>
        All,

        /// <summary>
        /// The player who created the room receives.
        /// </summary>
        MasterClient,
    }
}
