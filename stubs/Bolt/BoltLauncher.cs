// Stand-in for the middleware's BoltLauncher: starts it as server, client or single player, and
// stops it.
using UdpKit;

public static class BoltLauncher
{
    public static void SetUdpPlatform(UdpPlatform platform) { BoltCore.Platform = platform; }

    public static void StartServer() { StartServer(new UdpEndPoint(UdpIPv4Address.Any, 0)); }
    public static void StartServer(int port) { StartServer(new UdpEndPoint(UdpIPv4Address.Any, port)); }
    public static void StartServer(UdpEndPoint endpoint) { StartServer(endpoint, BoltRuntimeSettings.instance.GetConfigCopy(), null); }
    public static void StartServer(UdpEndPoint endpoint, string scene) { StartServer(endpoint, BoltRuntimeSettings.instance.GetConfigCopy(), scene); }
    public static void StartServer(UdpEndPoint endpoint, BoltConfig config) { StartServer(endpoint, config, null); }
    public static void StartServer(UdpEndPoint endpoint, BoltConfig config, string scene) { BoltCore.Start(BoltNetworkModes.Server, false, endpoint, config, scene); }

    public static void StartClient() { StartClient(new UdpEndPoint(UdpIPv4Address.Any, 0)); }
    public static void StartClient(int port) { StartClient(new UdpEndPoint(UdpIPv4Address.Any, port)); }
    public static void StartClient(UdpEndPoint endpoint) { StartClient(endpoint, BoltRuntimeSettings.instance.GetConfigCopy()); }
    public static void StartClient(UdpEndPoint endpoint, BoltConfig config) { BoltCore.Start(BoltNetworkModes.Client, false, endpoint, config, null); }

    public static void StartSinglePlayer() { StartSinglePlayer(BoltRuntimeSettings.instance.GetConfigCopy()); }
    public static void StartSinglePlayer(BoltConfig config) { BoltCore.Start(BoltNetworkModes.Server, true, default(UdpEndPoint), config, null); }

    public static void Shutdown() { BoltCore.Shutdown(); }
}
