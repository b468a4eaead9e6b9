namespace ylands.mp
{
    /// <summary>
    /// Network Connection Error Reason
    /// </summary>
    public enum ConnectionError
    {
        /// <summary>
        /// No error, connected to session.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Password for session is ot correct.
        /// </summary>
        BadPassword,

        /// <summary>
        /// Session is full and you can't join.
        /// </summary>
        TooManyPlayers,

        /// <summary>
        /// The same account is already in the session.
        /// </summary>
        SelrovelIdAlreadyInSession,

        /// <summary>
        /// Session doesn't have unused role for you.
        /// </summary>
        RoleUnavailable,

        /// <summary>
        /// User could not be reached over the network.
        /// </summary>
        HostUnreachable,

        /// <summary>
        /// Specified session does not exist.
        /// </summary>
        SessionNotFound,

        /// <summary>
        /// The connection request was invalid.
        /// </summary>
        InvalidConnectionRequest,

        /// <summary>
        /// The account is banned in this session.
        /// </summary>
        SelrovelIdBanned,

        /// <summary>
        /// Unknown error.
        /// </summary>
        UnknownError
    }
}
