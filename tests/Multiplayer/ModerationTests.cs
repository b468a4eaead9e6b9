using System.IO;
using System.Linq;
using Xunit;
using ylands;
using ylands.mp;
using ylands.persistence;

namespace Game.Tests.Multiplayer
{
    [Collection("Engine")]
    public class MultiplayerModerationTests
    {
        // The host types /kick on a guest joined from another process: the master drops its connection with the admin-kick
        // cause, the guest is back in its main menu telling why, and it can join again (a kick lists nothing).
        [Fact]
        public void KickedGuestHearsWhyAndRejoins()
        {
            MultiplayerJoinTests.HostForPeer(peer =>
            {
                Assert.True(peer.WaitFor("[peer] ready", 180), peer.Output);
                string name = Server.Instance.Connections.Single(c => !c.IsLocal).Player.NameTr;

                ConsoleCommandProcessor.Process("/kick " + name);

                Assert.Single(Server.Instance.Connections);
                Assert.True(peer.WaitFor("[peer] message " + "connectionLossCause.adminKick".LocalizeBase(), 120), peer.Output);
                Assert.True(peer.WaitFor("[peer] ready", 180, 2), peer.Output);
                Assert.Equal(MultiplayerPeer.Account, Server.Instance.Connections.Single(c => !c.IsLocal).SelrovelId);
            });
        }

        // The host types /ban on a guest joined from another process (as /kick does, the master drops its connection
        // with the admin-kick cause, which the guest hears); the guest goes into banlist.txt, which the master reads on
        // each join request (WorldTransferTests.HostAcceptsJoinRequestsByItsRules).
        [Fact]
        public void BannedGuestIsDroppedAndListed()
        {
            MultiplayerJoinTests.HostForPeer(peer =>
            {
                Assert.True(peer.WaitFor("[peer] ready", 180), peer.Output);
                string name = Server.Instance.Connections.Single(c => !c.IsLocal).Player.NameTr;

                ConsoleCommandProcessor.Process("/ban " + name);

                Assert.Single(Server.Instance.Connections);
                Assert.Equal(name + " (" + MultiplayerPeer.Account + ")", File.ReadAllLines(YSaveManager.RootSaveFolder + "/banlist.txt").Last());
                Assert.True(peer.WaitFor("connection lost due to AdminKick", 60), peer.Output);
            });
        }
    }
}
