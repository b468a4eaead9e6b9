/*
 * Passes every call straight to a DotNetSocket and counts, per remote end point, the bytes sent
 * and received. The counts build up in a dictionary until ReadAndResetStats hands them over and
 * empties it.
 */
using System.Collections.Generic;
using UdpKit;

/// <summary>
/// The socket of the relay platform. With no relay room joined every datagram goes straight to its
/// end point; bytes sent and received are counted per end point for the network stats.
/// </summary>
internal class PhotonFallbackSocket : UdpPlatformSocket
{
    private readonly DotNetSocket _direct;
    private readonly Dictionary<UdpEndPoint, UdpEndpointStats> _stats = new Dictionary<UdpEndPoint, UdpEndpointStats>();

    public PhotonFallbackSocket(PhotonFallbackPlatform platform, PhotonPoller poller)
        : base(platform)
    {
        _direct = new DotNetSocket(platform);
    }

    public override UdpEndPoint EndPoint
    {
        get { return _direct.EndPoint; }
    }

    public override bool IsBound
    {
        get { return _direct.IsBound; }
    }

    public override void Bind(UdpEndPoint endpoint)
    {
        _direct.Bind(endpoint);
    }

    public override int SendTo(byte[] buffer, int bytesToSend, UdpEndPoint endpoint)
    {
        int sent = _direct.SendTo(buffer, bytesToSend, endpoint);
        UdpEndpointStats stats = GetStats(endpoint);
        stats.BytesSent += sent;
        // Storing back adds the entry on an end point's first use and keeps the new total.
        _stats[endpoint] = stats;
        return sent;
    }

    public override int RecvFrom(byte[] buffer, ref UdpEndPoint remoteEndpoint)
    {
        int received = _direct.RecvFrom(buffer, ref remoteEndpoint);
        // Zero or fewer bytes count for nothing and create no entry.
        if (received > 0)
        {
            UdpEndpointStats stats = GetStats(remoteEndpoint);
            stats.BytesReceived += received;
            _stats[remoteEndpoint] = stats;
        }
        return received;
    }

    public override void Close()
    {
        _direct.Close();
    }

    public void ReadAndResetStats(List<UdpEndpointStats> into)
    {
        into.AddRange(_stats.Values);
        // Cleared after copying, so each call reports only traffic since the previous call, and
        // end points with no new traffic drop out.
        _stats.Clear();
    }

    private UdpEndpointStats GetStats(UdpEndPoint endpoint)
    {
        UdpEndpointStats stats;
        if (!_stats.TryGetValue(endpoint, out stats))
        {
            // The first time an end point is seen, its stats get the end point set, and the caller
            // adds the bytes.
            stats.Endpoint = endpoint;
        }
        return stats;
    }
}
