// Stand-in for the middleware's BoltConnection: a peer connected over UDP; its stream channels
// carry byte blocks, split into datagrams and joined again; its ping is the last keep-alive's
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
