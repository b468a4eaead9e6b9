// Stand-in for the middleware's BoltNetwork: what the game asks of the running network.
using Bolt;
using UdpKit;
using UnityEngine;

public static class BoltNetwork
{
    public static bool isRunning { get { return BoltCore.isRunning; } }
    public static bool isServer { get { return BoltCore.isServer; } }
    public static bool isClient { get { return BoltCore.isClient; } }
    public static BoltConnection server { get { return BoltCore.Server; } }
    public static float frameDeltaTime { get { return Time.fixedDeltaTime; } }

    public static BoltEntity Instantiate(PrefabId prefabId, IProtocolToken token) { return BoltCore.Instantiate(prefabId, token, Vector3.zero, Quaternion.identity); }
    public static BoltEntity Instantiate(GameObject prefab, IProtocolToken token) { return BoltCore.Instantiate(prefab, token, prefab.transform.position, prefab.transform.rotation); }

    public static void Destroy(GameObject gameObject) { BoltCore.Destroy(gameObject.GetComponent<BoltEntity>()); }

    public static void Accept(UdpEndPoint endpoint, IProtocolToken token) { BoltCore.Accept(endpoint, token); }
    public static void Refuse(UdpEndPoint endpoint, IProtocolToken token) { BoltCore.Refuse(endpoint, token); }

    public static void Connect(UdpEndPoint endpoint, IProtocolToken token) { BoltCore.Connect(endpoint, token); }
    public static void Connect(UdpSession session, IProtocolToken token) { BoltCore.Connect(session.LanEndPoint, token); }

    /// <summary>
    /// This stub uses only the name and ignores the mode and priority, whereas Bolt creates the
    /// channel with the given reliability mode and sending priority.
    /// </summary>
    public static UdpChannelName CreateStreamChannel(string name, UdpChannelMode mode, int priority) { return BoltCore.CreateStreamChannel(name); }

    public static void SetCanReceiveEntities(bool value) { BoltCore.CanReceiveEntities = value; }
    public static void SetHostInfo(string hostName, IProtocolToken token) { BoltCore.SetHostInfo(hostName, token); }
    public static void EnableLanBroadcast() { BoltCore.LanBroadcast = true; }
    public static void DisableLanBroadcast() { BoltCore.LanBroadcast = false; }
}
