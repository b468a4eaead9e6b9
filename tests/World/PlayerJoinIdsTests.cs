using UnityEngine;
using Xunit;
using ylands;

namespace Game.Tests.World
{
    // The transient ids of the players in a world (a byte; 0 means no player), as Player.AddToWorld and RemoveFromWorld
    // register and release them.
    [Collection("Engine")]
    public class PlayerJoinIdsTests
    {
        // Over a server's life players keep joining and leaving, and ids are not reused: each one who joins gets an id the
        // world finds it by, the 255th and those after it too.
        [Fact]
        public void PlayersKeepJoiningPastTheTwoHundredFiftyFifth()
        {
            var world = new WorldData(new YlandSettings());
            for (uint i = 1; i <= 300; i++)
            {
                var player = (Player)Entity.Create(new PlayerPrototype(), Vector3.zero, Quaternion.identity, default(PrefabReference),
                    name: "Guest" + i, uid: new Yuid(i + 1));
                world._addPlayer(player);
                Assert.False(player.TransientId.IsEmpty);
                Assert.Same(player, world.LookupPlayer(player.TransientId));
                world._deletePlayer(player);
            }
        }
    }
}
