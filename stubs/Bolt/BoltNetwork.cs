// Stand-in for the middleware's BoltNetwork: what the game asks of the running network.
using System.Collections.Generic;
using Bolt;
using UdpKit;
using UnityEngine;

public static class BoltNetwork
{
    public static bool isRunning { get { return BoltCore.isRunning; } }
    public static bool isServer { get { return BoltCore.isServer; } }
    public static bool isClient { get { return BoltCore.isClient; } }
    public static bool isSinglePlayer { get { return BoltCore.isSinglePlayer; } }
    public static bool isConnected { get { return BoltCore.isServer || BoltCore.Server != null; } }
    public static BoltConnection server { get { return BoltCore.Server; } }
    public static IEnumerable<BoltConnection> connections { get { return BoltCore.Connections; } }
    public static IEnumerable<BoltConnection> clients { get { return BoltCore.isServer ? BoltCore.Connections : new List<BoltConnection>(); } }
    public static IEnumerable<BoltEntity> entities { get { return BoltCore.Entities; } }
    public static int frame { get { return BoltCore.Frame; } }
    public static int serverFrame { get { return BoltCore.Frame; } }
    public static float frameDeltaTime { get { return Time.fixedDeltaTime; } }
    public static UdpEndPoint LocalEndPoint { get { return BoltCore.LocalEndPoint; } }

    public static BoltEntity Instantiate(PrefabId prefabId) { return BoltCore.Instantiate(prefabId, null, Vector3.zero, Quaternion.identity); }
    public static BoltEntity Instantiate(PrefabId prefabId, IProtocolToken token) { return BoltCore.Instantiate(prefabId, token, Vector3.zero, Quaternion.identity); }
    public static BoltEntity Instantiate(PrefabId prefabId, Vector3 position, Quaternion rotation) { return BoltCore.Instantiate(prefabId, null, position, rotation); }
    public static BoltEntity Instantiate(PrefabId prefabId, IProtocolToken token, Vector3 position, Quaternion rotation) { return BoltCore.Instantiate(prefabId, token, position, rotation); }

    public static BoltEntity Instantiate(GameObject prefab) { return BoltCore.Instantiate(prefab, null, prefab.transform.position, prefab.transform.rotation); }
    public static BoltEntity Instantiate(GameObject prefab, IProtocolToken token) { return BoltCore.Instantiate(prefab, token, prefab.transform.position, prefab.transform.rotation); }
    public static BoltEntity Instantiate(GameObject prefab, Vector3 position, Quaternion rotation) { return BoltCore.Instantiate(prefab, null, position, rotation); }
    public static BoltEntity Instantiate(GameObject prefab, IProtocolToken token, Vector3 position, Quaternion rotation) { return BoltCore.Instantiate(prefab, token, position, rotation); }

    public static BoltEntity Attach(GameObject gameObject) { return BoltCore.Attach(gameObject, default(PrefabId), null); }
    public static BoltEntity Attach(GameObject gameObject, IProtocolToken token) { return BoltCore.Attach(gameObject, default(PrefabId), token); }

    public static void Destroy(GameObject gameObject) { BoltCore.Destroy(gameObject.GetComponent<BoltEntity>()); }
    public static void Destroy(BoltEntity entity) { BoltCore.Destroy(entity); }
    public static void Detach(BoltEntity entity) { BoltCore.Detach(entity); }

    public static void Accept(UdpEndPoint endpoint) { BoltCore.Accept(endpoint, null); }
    public static void Accept(UdpEndPoint endpoint, IProtocolToken token) { BoltCore.Accept(endpoint, token); }
    public static void Refuse(UdpEndPoint endpoint) { BoltCore.Refuse(endpoint, null); }
    public static void Refuse(UdpEndPoint endpoint, IProtocolToken token) { BoltCore.Refuse(endpoint, token); }

    public static void Connect(UdpEndPoint endpoint) { BoltCore.Connect(endpoint, null); }
    public static void Connect(UdpEndPoint endpoint, IProtocolToken token) { BoltCore.Connect(endpoint, token); }
    public static void Connect(UdpSession session) { BoltCore.Connect(session, null); }
    public static void Connect(UdpSession session, IProtocolToken token) { BoltCore.Connect(session, token); }

    public static UdpChannelName CreateStreamChannel(string name, UdpChannelMode mode, int priority) { return BoltCore.CreateStreamChannel(name); }

    public static void SetCanReceiveEntities(bool value) { BoltCore.CanReceiveEntities = value; }
    public static void SetHostInfo(string hostName, IProtocolToken token) { BoltCore.SetHostInfo(hostName, token); }
    public static void EnableLanBroadcast() { BoltCore.LanBroadcast = true; }
    public static void DisableLanBroadcast() { BoltCore.LanBroadcast = false; }
}
