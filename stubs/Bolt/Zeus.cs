// Stand-in for the middleware's master server client (Bolt.Zeus): no master server is reached,
// so it is never connected and a connect attempt fails on the next network frame.
using UdpKit;

namespace Bolt
{
    public static class Zeus
    {
        public static bool IsConnected { get { return false; } }

        public static void Connect(UdpEndPoint endpoint)
        {
            BoltCore.Later(() => BoltCore.ForEachGlobalListener(l => l.ZeusConnectFailed(endpoint)));
        }

        public static void Disconnect() { }

        public static void RequestSessionList() { }
    }
}
