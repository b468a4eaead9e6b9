using Game.Tests.Starts;
using UdpKit;
using UnityEngine;
using Xunit;
using ylands.mp;

namespace Game.Tests.Multiplayer
{
    [Collection("Engine")]
    public class MultiplayerRestartTests
    {
        // A start asked for while networking runs (as the online games list restarts it as a client) waits for the
        // running session's stop to be done, then starts; the new session has registered its token types again and
        // sends a join request.
        [Fact]
        public void StartWhileRunningStopsThenStartsWithTokens()
        {
            int port = MultiplayerJoinTests.FreeUdpPort();
            PlaySceneTests.InMainMenu(new[] { "-i_NetClientPort:" + port }, () =>
            {
                for (int start = 0; start < 2; start++)
                {
                    bool started = false;
                    CommonLogic.StartClient(() => started = true);
                    for (int frame = 0; frame < 20 && !started; frame++)
                        EngineLoop.Step(0.1f);
                    Assert.True(started, "start " + start);
                    Assert.True(BoltNetwork.isClient);
                }
                BoltNetwork.Connect(new UdpEndPoint(UdpIPv4Address.Localhost, (ushort)MultiplayerJoinTests.FreeUdpPort()), new ConnectionRequestToken("", "1"));
            });
        }
    }
}
