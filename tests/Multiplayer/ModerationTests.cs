using System;
using System.IO;
using System.Linq;
using quarero.ServerMonitor;
using UnityEngine;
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

        // The server monitor (its scene kept beside the game's, as it is a program of its own) is linked to the dedicated
        // server it tests; a guest joins, and a line typed there without a slash goes to the server as "say", which
        // broadcasts it into the guest's chat.
        [Fact]
        public void MonitorsLineReachesTheGuestsChat()
        {
            string dataFolderPath = MainPage.DataFolderPath;
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            int localPort = MultiplayerJoinTests.FreeUdpPort(), remotePort = MultiplayerJoinTests.FreeUdpPort();
            try
            {
                MainPage page = ServerMonitorTests.MonitorScene(folder, localPort, remotePort);
                foreach (Component kept in new Component[] { page, UnityEngine.Object.FindObjectOfType<NetworkManager>(), page.ConsoleViewTextPrefab.transform })
                    UnityEngine.Object.DontDestroyOnLoad(kept.transform.root.gameObject);
                MultiplayerJoinTests.HostForPeer(peer =>
                {
                    Assert.True(peer.WaitFor("[peer] ready", 180), peer.Output);
                    Assert.True(NetworkManager.Servers[0].IsConnected);

                    page.CommandInputField.text = "Welcome aboard";
                    page.SendCommandButton.onClick.Invoke();

                    Assert.True(peer.WaitFor("[peer] chat Welcome aboard", 60), peer.Output);
                }, new[] { "-dedicatedserver", "-localport:" + localPort, "-remoteport:" + remotePort }, ServerMonitorBridge.LaunchDedicatedServerTest);
            }
            finally
            {
                foreach (ylands.ServerMonitor.Server server in NetworkManager.Servers) server.ClearConnection();
                NetworkManager.Servers.Clear();
                NetworkManager.MainPage = null;
                MainPage.DataFolderPath = dataFolderPath;
                Directory.Delete(folder, true);
            }
        }
    }
}
