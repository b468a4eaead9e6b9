namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>Types of disconnect causes passed on OnClientStatusEvent().</summary>
    public enum DisconnectCause
    {
        /// <summary>
        /// No cause for disconnect.
        /// </summary>
        None = 0,

        /// <summary>
        /// The server disconnected the client because there is no free slot in the room.
        /// </summary>
        DisconnectByServerUserLimit = 1,

        /// <summary>
        /// Kept apart from Exception (5); code that switches on the cause must handle both values
        /// separately.
        /// </summary>
        ExceptionOnConnect = 2,

        /// <summary>
        /// The server disconnected the client.
        /// </summary>
        DisconnectByServer = 3,

        /// <summary>
        /// The client timed out waiting for a response from the remote host.
        /// </summary>
        TimeoutDisconnect = 4,

        /// <summary>The client encountered an exception. See the error log for details.</summary>
        Exception = 5,
        
        /// <summary>
        /// The authentication details are either inaccurate or insufficient for connecting.
        /// </summary>
        InvalidAuthentication = 6,

        /// <summary>
        /// The CCU (concurrent online users) limit of your license was reached.
        /// </summary>
        MaxCcuReached = 7,

        /// <summary>
        /// One of the Exitgames Realtime apps got a login attempt from a region that is not 'white-listed'.
        /// </summary>
        InvalidRegion = 8,

        /// <summary>
        /// Values 0 to 10 are contiguous; a cause held only as a number maps back through these
        /// values, so none should be renumbered.
        /// </summary>
        OperationNotAllowedInCurrentState = 9,

        /// <summary>
        /// A custom authentication service or function might return a message about the cause for a CustomAuthenticationFailed.
        /// </summary>
        CustomAuthenticationFailed = 10,
    }
}
