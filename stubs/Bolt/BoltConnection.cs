// Stand-in for the middleware's BoltConnection: a peer connected over UDP; its stream channels
// carry byte blocks, split into datagrams (acknowledged, sent again until they arrive, taken in order) and joined again; its ping is the last keep-alive's
// round trip, its traffic counted each second.
using Bolt;
using UdpKit;

public class BoltConnection
{
    internal readonly UdpEndPoint m_EndPoint;
    internal bool m_CanReceiveEntities = true;
    internal bool m_Disconnected;
    internal uint m_LastReceived;
    internal int m_BytesIn, m_BytesOut;
    // Stream pieces not acknowledged yet (the first numbered m_StreamOutFirst), how many of them are sent, when the
    // first was sent; the number of the next piece to take in.
    internal readonly System.Collections.Generic.List<UdpPacket> m_StreamOut = new System.Collections.Generic.List<UdpPacket>();
    internal uint m_StreamOutFirst, m_StreamSentAt, m_StreamIn;
    internal int m_StreamSent;

    internal BoltConnection(UdpEndPoint endpoint)
    {
        m_EndPoint = endpoint;
    }

    public UdpEndPoint RemoteEndPoint { get { return m_EndPoint; } }
    public IProtocolToken DisconnectToken { get; internal set; }
    public object UserData { get; set; }
    /// <summary>Round trip in seconds.</summary>
    public float PingNetwork { get; internal set; }
    /// <summary>Traffic of the last whole second.</summary>
    public int BitsPerSecondIn { get; internal set; }
    public int BitsPerSecondOut { get; internal set; }

    public void SetCanReceiveEntities(bool value) { m_CanReceiveEntities = value; }

    public void StreamBytes(UdpChannelName channel, byte[] data) { BoltCore.SendStream(this, channel, data); }

    public void Disconnect(IProtocolToken token) { BoltCore.Disconnect(this, token, true); }

    public override string ToString() { return "[Connection " + m_EndPoint + "]"; }
}
