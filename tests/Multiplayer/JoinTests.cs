using System;
using System.Collections.Generic;
using System.Linq;
using Game.Tests.Starts;
using Xunit;
using ylands;
using ylands.mp;

namespace Game.Tests.Multiplayer
{
    [Collection("Engine")]
    public class MultiplayerJoinTests
    {
        // A port no socket of this machine holds now (runs of this test at the same time on one machine must not share ports).
        internal static int FreeUdpPort()
        {
            using (var probe = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0)))
                return ((System.Net.IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        // Hosts a new yland in this process on free ports, open on the LAN as the game overview panel opens it
        // (settings and GameVisibility), then starts the peer and runs the check on the ready game. A host other than
        // PlaySceneTests.HostNewYland may be given, with its command line: its game opens itself (a dedicated server's).
        internal static void HostForPeer(Action<MultiplayerPeer> check, string[] args = null, Action host = null)
        {
            int hostPort = FreeUdpPort(), lanPort = FreeUdpPort(), clientPort = FreeUdpPort();
            BoltConfig config = BoltRuntimeSettings.instance.config;
            ushort lanPortBefore = config.lanBroadcastPort;
            int timeoutBefore = config.connectionTimeout;
            config.lanBroadcastPort = (ushort)lanPort;
            config.connectionTimeout = MultiplayerPeer.ConnectionTimeout;
            try
            {
                PlaySceneTests.PlayFromMainMenu(new[] { "-i_NetHostPort:" + hostPort }.Concat(args ?? new string[0]).ToArray(), host ?? PlaySceneTests.HostNewYland, () =>
                {
                    Assert.True(g.IsGameReady);
                    if (host == null)
                    {
                        g.GameState.Settings.mMaxConcurrentPlayers = 4;
                        g.GameState.Settings.mNetworkVisibility = NetworkGameVisibility.LAN;
                        object visibility = typeof(g).Assembly.GetType("ylands.mp.GameVisibility").GetProperty("Instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
                        visibility.GetType().GetProperty("CurrentVisibility").SetValue(visibility, NetworkGameVisibility.LAN);
                    }
                    using (var peer = new MultiplayerPeer(lanPort, clientPort))
                    {
                        try { check(peer); }
                        catch (Exception) { Console.WriteLine(peer.Output); throw; }
                    }
                });
            }
            finally
            {
                config.lanBroadcastPort = lanPortBefore;
                config.connectionTimeout = timeoutBefore;
            }
        }

        // The jobs of a guest joined to the game hosted here share one host and guest (those of this class,
        // MultiplayerMovementTests and MultiplayerModerationTests): the first test that asks runs every job's check in it,
        // in this order (the host's exit last, after the ban, which it lifts); each test then reports its own job's outcome.
        static Dictionary<string, Exception> s_Outcomes;

        internal static void Check(string job)
        {
            if (s_Outcomes == null)
            {
                var outcomes = new Dictionary<string, Exception>();
                var jobs = new List<KeyValuePair<string, Action<MultiplayerPeer>>>
                {
                    new KeyValuePair<string, Action<MultiplayerPeer>>("join", Join),
                    new KeyValuePair<string, Action<MultiplayerPeer>>("walk", MultiplayerMovementTests.Walk),
                    new KeyValuePair<string, Action<MultiplayerPeer>>("kick", MultiplayerModerationTests.Kick),
                    new KeyValuePair<string, Action<MultiplayerPeer>>("ban", MultiplayerModerationTests.Ban),
                    new KeyValuePair<string, Action<MultiplayerPeer>>("exit", MultiplayerModerationTests.Exit),
                };
                HostForPeer(peer =>
                {
                    foreach (var pair in jobs)
                    {
                        try { pair.Value(peer); outcomes[pair.Key] = null; }
                        catch (Exception e) { outcomes[pair.Key] = e; }
                    }
                });
                s_Outcomes = outcomes;
            }
            if (s_Outcomes[job] != null)
                throw new Exception(job + " failed", s_Outcomes[job]);
        }

        // A guest in another process finds the game hosted here on the LAN and joins it from its main menu: the master
        // accepts it, asks it for its character, spawns its player and sends it the world in chunks; the guest builds
        // its game from them and is in it with that player, where the host's chat line comes up in a speech bubble.
        [Fact]
        public void GuestFindsAndJoinsHostedGame() { Check("join"); }

        static void Join(MultiplayerPeer peer)
        {
            // A deer beside the host's player, in the world the guest is sent.
            g.SpawnStaticEntity(new SpawnJob(Animal.Create(new AssetID(800), g.Player.Position + new UnityEngine.Vector3(2, 0, 2), UnityEngine.Quaternion.identity, default(EntityVariantDescriptor))), true);
            Assert.True(peer.WaitFor("[peer] found", 120), peer.Output);
            Assert.True(peer.WaitFor("[peer] ready", 120), peer.Output);

            ServerToClientConnection guest = Server.Instance.Connections.Single(c => !c.IsLocal);
            Assert.Equal(MultiplayerPeer.Account, guest.SelrovelId);
            Assert.Contains("[peer] ready " + guest.Player.NameTr, peer.Output);
            Assert.DoesNotContain("read missmatch", peer.Output); // the world's entities (the deer among them) read as they were written

            // A line the host says in its chat shows in the host player's bubble on the guest too.
            CChat.Instance.ProcessConsoleInput("hello guest");
            Assert.True(peer.WaitFor("[peer] bubble hello guest", 60), peer.Output);
        }
    }
}
