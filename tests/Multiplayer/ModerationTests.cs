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
        // The host types the command (e.g. "/kick") with the joined guest's name, which drops the guest's connection; then
        // check looks on.
        static void DropJoinedGuest(MultiplayerPeer peer, string command, Action<string> check)
        {
            Assert.True(peer.WaitFor("[peer] ready", 180), peer.Output);
            string name = Server.Instance.Connections.Single(c => !c.IsLocal).Player.NameTr;

            ConsoleCommandProcessor.Process(command + " " + name);

            Assert.True(peer.RunUntil(() => Server.Instance.Connections.Count == 1, 10)); // the master hears the drop on its next network frame
            check(name);
        }

        // /kick drops the guest with the admin-kick cause: the guest is back in its main menu telling why, and it can
        // join again (a kick lists nothing). (In the joined game MultiplayerJoinTests shares, after the guest's walk.)
        [Fact]
        public void KickedGuestHearsWhyAndRejoins() { MultiplayerJoinTests.Check("kick"); }

        internal static void Kick(MultiplayerPeer peer)
        {
            DropJoinedGuest(peer, "/kick", name =>
            {
                Assert.True(peer.WaitFor("[peer] message " + "connectionLossCause.adminKick".LocalizeBase(), 120), peer.Output);
                Assert.True(peer.WaitFor("[peer] ready", 180, 2), peer.Output);
                Assert.True(peer.RunUntil(() => Server.Instance.Connections.Any(c => !c.IsLocal && c.SelrovelId == MultiplayerPeer.Account), 30), peer.Output);
                Assert.False(peer.Output.Contains("Exception:"), peer.Output); // the kicked guest logs no exception
            });
        }

        // /ban drops the guest as /kick does (the guest hears the admin-kick cause) and puts it into banlist.txt, which
        // the master reads on each join request (WorldTransferTests.HostAcceptsJoinRequestsByItsRules): the guest's join
        // from its menu again is refused, it reads why in its menu's message box, confirms it and its menu is shown again.
        // (In the joined game MultiplayerJoinTests shares, last, as the guest does not come back.)
        [Fact]
        public void BannedGuestIsDroppedAndListed() { MultiplayerJoinTests.Check("ban"); }

        internal static void Ban(MultiplayerPeer peer)
        {
            int drops = peer.Count("connection lost due to AdminKick");
            DropJoinedGuest(peer, "/ban", name =>
            {
                Assert.Equal(name + " (" + MultiplayerPeer.Account + ")", File.ReadAllLines(YSaveManager.RootSaveFolder + "/banlist.txt").Last());
                Assert.True(peer.WaitFor("connection lost due to AdminKick", 60, drops + 1), peer.Output);
                string refused = "[peer] message " + "connectionError.SelrovelIdBanned".LocalizeBase();
                Assert.True(peer.WaitFor(refused, 120), peer.Output);
                Assert.True(peer.RunUntil(() => peer.Output.Substring(peer.Output.LastIndexOf(refused)).Contains("[peer] menu shown"), 60), peer.Output);
            });
        }

        // The host leaves its game with its in-game menu's Exit to main menu while the guest is in it (the ban lifted, the
        // guest joined again): the host is back in its main menu, the guest hears the server shut down, and it logs no
        // exception. (In the joined game MultiplayerJoinTests shares, after the ban.)
        [Fact]
        public void HostLeavesWithGuestIn() { MultiplayerJoinTests.Check("exit"); }

        internal static void Exit(MultiplayerPeer peer)
        {
            string list = YSaveManager.RootSaveFolder + "/banlist.txt";
            File.WriteAllLines(list, File.ReadAllLines(list).Where(l => !l.EndsWith("(" + MultiplayerPeer.Account + ")")));
            peer.Tell("join");
            Assert.True(peer.WaitFor("[peer] ready", 180, 3), peer.Output);
            Input.SetKey(KeyCode.Escape, true);
            EngineLoop.Step(0.02f);
            Input.SetKey(KeyCode.Escape, false);
            EngineLoop.Step(0.02f);
            ylands.gui.g.Menu.m_PanelMenuTop.m_ExitMMButton.OnSubmit(null);
            Assert.True(peer.RunUntil(() => UnityEngine.Object.FindObjectOfType<ylands.gui.CStarterScene>() != null, 120), peer.Output);
            Assert.True(peer.WaitFor("[peer] message " + "connectionLossCause.serverShutdown".LocalizeBase(), 120), peer.Output);
            Assert.False(peer.Output.Contains("Exception:"), peer.Output);
        }

        // The server monitor (its scene kept beside the game's, as it is a program of its own) is linked to the dedicated
        // server it tests and hosts a game there with its own Host Game panel: EXPLORE, NEW GAME (sent as "start"). The game
        // opens itself on the LAN, where a guest finds it and joins its large world. A line typed in the monitor without a
        // slash goes to the server as "say", which broadcasts it into the guest's chat; the admin tools' max players and
        // password change the game's settings, and their Kick drops the guest, who hears why. Its online list, still
        // searching, then holds only the game the monitor switches to (Create, NEW GAME, the create form's name and seed):
        // the Explore session, gone, drops off it.
        [Fact]
        public void MonitorHostsGameAndItsToolsActOnTheGuest()
        {
            string dataFolderPath = MainPage.DataFolderPath;
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            int localPort = MultiplayerJoinTests.FreeUdpPort(), remotePort = MultiplayerJoinTests.FreeUdpPort();
            try
            {
                MainPage page = ServerMonitorTests.MonitorScene(folder, localPort, remotePort);
                foreach (Component kept in new Component[] { page, UnityEngine.Object.FindObjectOfType<NetworkManager>(), page.ConsoleViewTextPrefab.transform })
                    UnityEngine.Object.DontDestroyOnLoad(kept.transform.root.gameObject);
                ylands.ServerMonitor.Server server = NetworkManager.Servers[0];
                MultiplayerJoinTests.HostForPeer(peer =>
                {
                    Assert.True(peer.WaitFor("[peer] found Explore", 180), peer.Output);
                    Assert.True(peer.WaitFor("[peer] ready", 180), peer.Output);
                    Assert.True(server.IsConnected);

                    page.CommandInputField.text = "Welcome aboard";
                    page.SendCommandButton.onClick.Invoke();
                    Assert.True(peer.WaitFor("[peer] chat Welcome aboard", 60), peer.Output);

                    page.AdminToolsButton.onClick.Invoke();
                    page.AdminTools.MaxPlayersInputField.text = "3";
                    page.AdminTools.ServerPasswordInputField.text = "secret";
                    page.AdminTools.OKButton.onClick.Invoke();
                    Assert.True(peer.RunUntil(() => g.GameState.Settings.mMaxConcurrentPlayers == 3 && g.GameState.Settings.mMpPassword == "secret", 30));

                    page.AdminToolsButton.onClick.Invoke();
                    Assert.Equal("Guest (" + MultiplayerPeer.Account + ")", page.AdminTools.PlayersDropdown.captionText.text);
                    int kicked = peer.Output.Length;
                    page.AdminTools.KickButton.onClick.Invoke();
                    Assert.True(peer.WaitFor("[peer] message " + "connectionLossCause.adminKick".LocalizeBase(), 120), peer.Output);
                    Assert.True(server.IsConnected);
                    Assert.True(peer.RunUntil(() => peer.Output.IndexOf("|Explore|", kicked) > 0, 60), peer.Output); // its list has the game again

                    Host(page, "Create (", "Gull Isle", "4711");
                    Func<string> list = () => { string output = peer.Output; return output.Substring(output.LastIndexOf("[net] accepted")); }; // the guest's last session list
                    Assert.True(peer.RunUntil(() => g.IsGameReady && g.GameState.Settings.mName == "Gull Isle" && list().Contains("|Gull Isle|"), 300), peer.Output);
                    Assert.True(peer.RunUntil(() => list().StartsWith("[net] accepted 1/1 sessions"), 30), list());
                    Assert.Equal("4711", g.GameState.Settings.mSeed);
                }, new[] { "-dedicatedserver", "-localport:" + localPort, "-remoteport:" + remotePort }, () =>
                {
                    var clock = System.Diagnostics.Stopwatch.StartNew();
                    while (server.ScenarioSavesDictionary.Count == 0 && clock.Elapsed.TotalSeconds < 60)
                    {
                        EngineLoop.Step(0.1f);
                        System.Threading.Thread.Sleep(5);
                    }
                    Host(page, "EXPLORE (", null, null);
                });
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

        // The monitor's Host Game panel: the scenario, NEW GAME, a Create game's name and seed, four players; OK.
        static void Host(MainPage page, string scenario, string name, string seed)
        {
            page.HostGameButton.onClick.Invoke();
            ylands.ServerMonitor.HostGame host = page.HostGame;
            host.ScenariosDropdown.value = host.ScenariosDropdown.options.FindIndex(o => o.text.StartsWith(scenario));
            Assert.Equal(name != null, host.CreateModeCanvas.gameObject.activeSelf);
            if (name != null)
            {
                host.YlandNameInput.text = name;
                host.SeedInput.text = seed;
            }
            host.MaxPlayersInputField.text = "4";
            host.OKButton.onClick.Invoke();
        }
    }
}
