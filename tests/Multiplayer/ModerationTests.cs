using System;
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
        // A guest joins from another process; the host types the command (e.g. "/kick") with the guest's name, which
        // drops the guest's connection; then check looks on.
        static void DropJoinedGuest(string command, Action<MultiplayerPeer, string> check)
        {
            MultiplayerJoinTests.HostForPeer(peer =>
            {
                Assert.True(peer.WaitFor("[peer] ready", 180), peer.Output);
                string name = Server.Instance.Connections.Single(c => !c.IsLocal).Player.NameTr;

                ConsoleCommandProcessor.Process(command + " " + name);

                Assert.Single(Server.Instance.Connections);
                check(peer, name);
            });
        }

        // /kick drops the guest with the admin-kick cause: the guest is back in its main menu telling why, and it can
        // join again (a kick lists nothing).
        [Fact]
        public void KickedGuestHearsWhyAndRejoins()
        {
            DropJoinedGuest("/kick", (peer, name) =>
            {
                Assert.True(peer.WaitFor("[peer] message " + "connectionLossCause.adminKick".LocalizeBase(), 120), peer.Output);
                Assert.True(peer.WaitFor("[peer] ready", 180, 2), peer.Output);
                Assert.True(peer.RunUntil(() => Server.Instance.Connections.Any(c => !c.IsLocal && c.SelrovelId == MultiplayerPeer.Account), 30), peer.Output);
            });
        }

        // /ban drops the guest as /kick does (the guest hears the admin-kick cause) and puts it into banlist.txt, which
        // the master reads on each join request (WorldTransferTests.HostAcceptsJoinRequestsByItsRules).
        [Fact]
        public void BannedGuestIsDroppedAndListed()
        {
            DropJoinedGuest("/ban", (peer, name) =>
            {
                Assert.Equal(name + " (" + MultiplayerPeer.Account + ")", File.ReadAllLines(YSaveManager.RootSaveFolder + "/banlist.txt").Last());
                Assert.True(peer.WaitFor("connection lost due to AdminKick", 60), peer.Output);
            });
        }
    }
}
