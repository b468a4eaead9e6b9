namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum JoinMode : byte
    {
        /// <summary>
        /// Implicit byte values 0 to 3 follow declaration order, so reordering changes each
        /// member's value.
        /// </summary>
        Default,

        /// <summary>Enables the join operation to create a room if it does not exist. The result is the same as when using a CreateGame operation.</summary>
        CreateIfNotExists,
    
        /// <summary>Will let the user (re)join if he's not active in the specified room.</summary>
        JoinOrRejoin,
    
        RejoinOnly
    }
}
