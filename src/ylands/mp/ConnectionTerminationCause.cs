namespace ylands.mp
{
    /// <summary>
    /// Reasons a connection ended.
    /// </summary>
    public enum ConnectionTerminationCause
    {
        /// <summary>
        /// E.g. server shut down the connection / connection dropped
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Kicked by admin
        /// </summary>
        AdminKick,

        /// <summary>
        /// The session itself was shut down.
        /// </summary>
        SessionShutdown,
        /// <summary>
        /// Client requested to disconnect (Mp.Disconnect())
        /// </summary>
        Requested
    }
}
