// Stand-in for the middleware's BoltLauncher: starts it as server (loading the server's scene once
// started; its clients load it once connected), client or single player, and stops it.
using UdpKit;

public static class BoltLauncher
{
    public static void SetUdpPlatform(UdpPlatform platform) { BoltCore.Platform = platform; }

    public static void StartServer(UdpEndPoint endpoint, BoltConfig config, string scene) { BoltCore.Start(BoltNetworkModes.Server, false, endpoint, config, scene); }

    public static void StartClient(UdpEndPoint endpoint, BoltConfig config) { BoltCore.Start(BoltNetworkModes.Client, false, endpoint, config, null); }

    public static void StartSinglePlayer() { BoltCore.Start(BoltNetworkModes.Server, true, default(UdpEndPoint), BoltRuntimeSettings.instance.GetConfigCopy(), null); }

    public static void Shutdown() { BoltCore.Shutdown(); }
}
