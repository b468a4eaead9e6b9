/*
 * Byte-valued lobby kinds; the value 1 is unassigned between Default and SqlLobby.
 */
namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum LobbyType : byte
    {
        Default = 0,
        
        SqlLobby = 2,
        
        AsyncRandomLobby = 3,
    }
}
