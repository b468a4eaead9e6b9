using System.IO;
using System.Linq;
using Game.Tests.Starts;
using Xunit;
using ylands;
using ylands.mp;
using ylands.persistence;

namespace Game.Tests.Multiplayer
{
    [Collection("Engine")]
    public class MultiplayerModerationTests
    {
        // The host types /kick and /ban on a guest joined from another process: a kicked guest is sent back to its main
        // menu and may join again; a banned one goes into banlist.txt and its next join is refused.
        [Fact]
        public void KickedGuestRejoinsBannedGuestIsRefused()
        {
            MultiplayerJoinTests.HostForPeer(peer =>
            {
                Assert.True(peer.WaitFor("[peer] ready", 180), peer.Output);
                string name = Server.Instance.Connections.Single(c => !c.IsLocal).Player.NameTr;

                ConsoleCommandProcessor.Process("/kick " + name);
                Assert.True(peer.WaitFor("[peer] menu", 60, 2), peer.Output);
                Assert.DoesNotContain(Server.Instance.Connections, c => !c.IsLocal && c.Player != null && c.Player.NameTr == name);
                Assert.True(peer.WaitFor("[peer] ready", 180, 2), peer.Output);

                ConsoleCommandProcessor.Process("/ban " + name);
                Assert.Contains("(" + MultiplayerPeer.Account + ")", File.ReadAllText(YSaveManager.RootSaveFolder + "/banlist.txt"));
                Assert.True(peer.WaitFor("joining the session failed: SelrovelIdBanned", 120), peer.Output);
                Assert.Single(Server.Instance.Connections);
            });
        }
    }
}
