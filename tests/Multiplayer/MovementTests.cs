using System.Linq;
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
        // and sends them to the master, whose copy of the guest's player runs them and walks (a few steps: the world
        // differs between runs and the way ahead may be blocked soon).
        [Fact]
        public void GuestHoldsForwardAndWalksOnTheHost()
        {
            MultiplayerJoinTests.HostForPeer(peer =>
            {
                Assert.True(peer.WaitFor("[peer] ready", 180), peer.Output);
                Player guest = Server.Instance.Connections.Single(c => !c.IsLocal).Player;
                peer.RunUntil(() => false, 2); // it lands where it was spawned
                Vector3 start = guest.Position;

                peer.Tell("hold W");

                Assert.True(peer.RunUntil(() => new Vector2(guest.Position.x - start.x, guest.Position.z - start.z).magnitude > 0.25f, 120),
                    start + " -> " + guest.Position + "\n" + peer.Output);
            });
        }
    }
}
