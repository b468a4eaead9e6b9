using Xunit;
using ylands;
using ylands.mp;

namespace Game.Tests.Starts
{
    [Collection("Engine")]
    public class PlayModeTests
    {
        // The dedicated server's test launch from the main menu (a new yland of the creative scenario in
        // DedicatedServerMode) comes up ready, with its world engine running and no local player or UI (blocks load
        // around the players who join).
        [Fact]
        public void DedicatedServerOnNewWorldBecomesReady()
        {
            PlaySceneTests.PlayFromMainMenu(new[] { "-dedicatedserver", "-localport:25320", "-remoteport:25321" },
                ServerMonitorBridge.LaunchDedicatedServerTest, () =>
                {
                    Assert.True(g.IsGameReady);
                    Assert.IsType<DedicatedServerMode>(g.Mode);
                    Assert.Null(g.LocalState);
                    Assert.NotNull(g.World.Engine);
                });
        }
    }
}
