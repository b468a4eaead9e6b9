using System.Linq;
using TerrainEngine;
using UnityEngine;
using Xunit;
using ylands;
using ylands.mp;

namespace Game.Tests.Multiplayer
{
    [Collection("Engine")]
    public class MultiplayerMovementTests
    {
        // The guest in another process holds W: its player controller makes commands of the input, predicts them there
        // and sends them to the master, whose copy of the guest's player runs them and walks (a few steps). The master
        // lets no player move in a terrain block it has not built (PlayerController.IsValidPosition).
        // (In the joined game MultiplayerJoinTests shares.)
        [Fact]
        public void GuestHoldsForwardAndWalksOnTheHost() { MultiplayerJoinTests.Check("walk"); }

        internal static void Walk(MultiplayerPeer peer)
        {
            Assert.True(peer.WaitFor("[peer] ready", 180), peer.Output);
            Player guest = Server.Instance.Connections.Single(c => !c.IsLocal).Player;
            VectorI3 block = TerrainInformation.Instance.GetBlockFromWorldPosition(guest.Position);
            Assert.True(peer.RunUntil(() => g.World.Engine.IsBlockBuilt(block), 120), peer.Output);
            Vector3 start = guest.Position;

            peer.Tell("hold W");

            Assert.True(peer.RunUntil(() => new Vector2(guest.Position.x - start.x, guest.Position.z - start.z).magnitude > 0.25f, 120),
                start + " -> " + guest.Position + "\n" + peer.Output);
        }
    }
}
