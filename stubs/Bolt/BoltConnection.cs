// Stand-in for the middleware's BoltConnection: a peer connected over UDP; its stream channels
// carry byte blocks, split into datagrams and joined again.
using Bolt;
using UdpKit;

public class BoltConnection
{
    internal readonly UdpEndPoint m_EndPoint;
    internal readonly UdpPlatformSocket m_Socket;
    internal bool m_CanReceiveEntities = true;
    internal uint m_LastReceived;

    internal BoltConnection(UdpPlatformSocket socket, UdpEndPoint endpoint, uint id)
    {
        m_Socket = socket;
        m_EndPoint = endpoint;
        ConnectionId = id;
    }

    public uint ConnectionId { get; private set; }
    public UdpEndPoint RemoteEndPoint { get { return m_EndPoint; } }
    public IProtocolToken ConnectToken { get; internal set; }
    public IProtocolToken AcceptToken { get; internal set; }
    public IProtocolToken DisconnectToken { get; internal set; }
    public bool IsDisconnected { get; internal set; }
    public object UserData { get; set; }
    public float PingNetwork { get { return 0f; } }
    public int RemoteFrame { get { return BoltNetwork.serverFrame; } }

    public bool CanReceiveEntities { get { return m_CanReceiveEntities; } }
    public void SetCanReceiveEntities(bool value) { m_CanReceiveEntities = value; }

    public void StreamBytes(UdpChannelName channel, byte[] data) { BoltCore.SendStream(this, channel, data); }

    public void Disconnect() { Disconnect(null); }
    public void Disconnect(IProtocolToken token) { BoltCore.Disconnect(this, token, true); }

    public override string ToString() { return "[Connection " + m_EndPoint + "]"; }
}
