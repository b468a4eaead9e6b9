/*
 * Names the four room-entry operations: create, join, random join, join-or-create.
 */
namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum JoinType
    {
        CreateRoom,
        JoinRoom,
        JoinRandomRoom,
        JoinOrCreateRoom
    }
}
