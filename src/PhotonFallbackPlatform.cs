/*
 * Runs the networking layer over Photon-backed sockets, while broadcast sockets stay on the .NET
 * socket. The poller is driven from both the network loop and the game thread. Once shutdown
 * finishes it is disconnected and dropped, and both updates then skip it. On the game thread, at
 * most about once per second, the first created socket's per-endpoint traffic counters are read
 * and reset into a list that GetNetworkStats returns by reference.
 */
using System.Collections.Generic;
using UdpKit;

public class PhotonPlatformConfig
{
    public string AppId;
    public string RegionMaster;
}

internal class PhotonFallbackPlatform : DotNetPlatform
{
    private List<UdpEndpointStats> _currentPerSecondStats = new List<UdpEndpointStats>();
    private PhotonPoller _poller;
    private PhotonFallbackSocket _socket;
    private uint _tLastStatPollMs;

    public PhotonFallbackPlatform(PhotonPlatformConfig config)
    {
        _poller = new PhotonPoller(config);
    }

    public PhotonPoller PhotonInterface
    {
        get { return _poller; }
    }

    public List<UdpEndpointStats> GetNetworkStats()
    {
        return _currentPerSecondStats;
    }

    public override void NetworkLoopUpdate()
    {
        if (_poller != null)
        {
            _poller.NetworkThreadUpdate();
        }
    }

    public override UdpPlatformSocket CreateSocket()
    {
        var result = new PhotonFallbackSocket(this, _poller);
        // Only the first socket created is kept for the per-second statistics.
        if (_socket == null)
        {
            _socket = result;
        }
        return result;
    }

    public override UdpPlatformSocket CreateBroadcastSocket(UdpEndPoint endpoint)
    {
        return new DotNetSocket(this);
    }

    public void BoltShutdownDone()
    {
        _poller.Disconnect();
        _poller = null;
    }

    public void BoltStartDone()
    {
    }

    public void GameThreadUpdate()
    {
        if (_socket != null)
        {
            uint tNow = GetPrecisionTime();
            // The unsigned subtraction still gives the elapsed time when the clock value wraps
            // around.
            if (tNow - _tLastStatPollMs > 1000)
            {
                _currentPerSecondStats.Clear();
                _socket.ReadAndResetStats(_currentPerSecondStats);

                // The first read is discarded because its counters do not cover a window that
                // began at an earlier poll.
                if (_tLastStatPollMs == 0)
                {
                    _currentPerSecondStats.Clear();
                }

                _tLastStatPollMs = tNow;
            }
        }

        if (_poller != null)
        {
            _poller.GameThreadUpdate();
        }
    }
}
