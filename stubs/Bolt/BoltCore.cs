// Stand-in for the middleware's core (BoltCore): runs the network for the launcher and BoltNetwork.
// Within one process the host calls its own listeners directly; between processes connections,
// stream data, global events, the server's entities with their states and control, and the
// controller's commands travel as UDP datagrams (on this machine's loopback address).
// Hosts answer LAN session queries on a port of this machine (BoltConfig.lanBroadcastPort).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bolt;
using BoltInternal;
using UdpKit;
using UnityEngine;

public static class BoltCore
{
    const byte MsgConnectRequest = 1, MsgAccept = 2, MsgRefuse = 3, MsgStream = 4, MsgDisconnect = 5,
        MsgEvent = 6, MsgSessionQuery = 7, MsgSessionInfo = 8, MsgKeepAlive = 9,
        MsgEntityCreate = 10, MsgEntityState = 11, MsgEntityDestroy = 12, MsgEntityControl = 13, MsgCommand = 14, MsgKeepAliveAnswer = 15, MsgStreamAck = 16;
    // A stream's pieces in flight are at most StreamWindow bytes (within a socket's default receive buffer); those not
    // acknowledged within StreamResend ms are sent again. A LAN session not heard of for LanSessionTimeout s is gone.
    const int StreamPiece = 60000, StreamWindow = 128 * 1024, StreamResend = 500, LanSessionTimeout = 5;

    static readonly List<GlobalEventListenerBase> s_Listeners = new List<GlobalEventListenerBase>();
    static readonly List<BoltConnection> s_Connections = new List<BoltConnection>();
    static readonly List<BoltEntity> s_Entities = new List<BoltEntity>();
    static readonly List<string> s_Channels = new List<string>();
    static readonly HashSet<UdpEndPoint> s_PendingRequests = new HashSet<UdpEndPoint>();
    static readonly Dictionary<string, List<byte[]>> s_Incoming = new Dictionary<string, List<byte[]>>();
    static readonly Dictionary<Guid, UdpSession> s_Sessions = new Dictionary<Guid, UdpSession>();
    static readonly Dictionary<ulong, BoltEntity> s_Proxies = new Dictionary<ulong, BoltEntity>();
    static readonly Dictionary<string, GameObject> s_PrefabsByName = new Dictionary<string, GameObject>();
    static readonly byte[] s_Receive = new byte[65536];
    static readonly List<Action> s_Later = new List<Action>();
    static readonly List<Action> s_ShutdownDone = new List<Action>();

    static BoltNetworkModes s_Mode;
    static BoltConfig s_Config;
    static UdpPlatformSocket s_Socket;
    static UdpPlatformSocket s_LanSocket;
    static GameObject s_Control;
    static string s_HostName;
    static Guid s_SessionId;
    static ulong s_NextNetworkId;
    static float s_NextLanQuery;
    static UdpEndPoint s_ConnectingTo;
    static IProtocolToken s_ConnectToken;
    static bool s_Connecting;
    static bool s_StartDonePending;
    static bool s_ShuttingDown;
    static uint s_ConnectStarted;
    static uint s_NextKeepAlive;

    public static UdpPlatform Platform;
    public static bool isRunning { get; private set; }
    public static bool isServer { get { return isRunning && s_Mode == BoltNetworkModes.Server; } }
    public static bool isClient { get { return isRunning && s_Mode == BoltNetworkModes.Client; } }
    public static bool isSinglePlayer { get; private set; }
    public static int Frame { get; private set; }
    internal static BoltConnection Server { get; private set; }
    /// <summary>The server's scene, which a client loads once connected.</summary>
    internal static string Scene;
    internal static bool CanReceiveEntities = true;
    internal static bool LanBroadcast;

    // ---- start and stop ----

    internal static void Start(BoltNetworkModes mode, bool singlePlayer, UdpEndPoint endpoint, BoltConfig config, string scene)
    {
        if (isRunning)
            ShutdownImmediate();
        s_Mode = mode;
        Scene = scene;
        isSinglePlayer = singlePlayer;
        s_Config = config;
        s_SessionId = Guid.NewGuid();
        Frame = 0;
        CanReceiveEntities = true;
        LanBroadcast = false;
        s_Channels.Clear();
        s_Sessions.Clear();
        CallGameStatic("BoltInternal.BoltNetworkInternal_User", "EnvironmentSetup");

        isRunning = true;
        s_Control = new GameObject("BoltControl");
        UnityEngine.Object.DontDestroyOnLoad(s_Control);
        s_Control.AddComponent<BoltPoll>();
        foreach (Type type in GlobalBehaviourTypes(mode))
            s_Control.AddComponent(type);

        if (!singlePlayer)
        {
            try
            {
                s_Socket = (Platform ?? new DotNetPlatform()).CreateSocket();
                s_Socket.Bind(endpoint);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                ForEachGlobalListener(l => l.BoltStartFailed());
                Shutdown();
                return;
            }
        }
        ForEachGlobalListener(l => l.BoltStartBegin());
        // A socket's start is done on the next network frame (the server then loads its scene); a single player has none.
        s_StartDonePending = true;
        if (singlePlayer)
            StartDone();
    }

    static void StartDone()
    {
        s_StartDonePending = false;
        ForEachGlobalListener(l => l.BoltStartDone());
        // The scene is loaded straight through Unity's SceneManager, and no scene-load callbacks
        // such as SceneLoadLocalBegin or SceneLoadLocalDone are raised around it. Bolt's own scene
        // loading raises those callbacks on the global listeners.
        if (isServer && Scene != null)
            UnityEngine.SceneManagement.SceneManager.LoadScene(Scene);
    }

    /// <summary>
    /// Begins the stop: the connections and entities go and the sockets close now; the stop is done on the next
    /// network frame (or when the middleware's object goes), when the done callbacks given to BoltShutdownBegin run.
    /// A single player has no socket to close: its stop is done at once.
    /// </summary>
    internal static void Shutdown()
    {
        if (!isRunning || s_ShuttingDown)
            return;
        s_ShuttingDown = true;
        ForEachGlobalListener(l => l.BoltShutdownBegin(cb => s_ShutdownDone.Add(cb)));
        foreach (BoltConnection connection in s_Connections.ToArray())
            Disconnect(connection, null, true);
        if (Server != null)
            Disconnect(Server, null, true);
        foreach (BoltEntity entity in s_Entities.ToArray())
            Destroy(entity);
        if (s_Socket != null)
            s_Socket.Close();
        if (s_LanSocket != null)
            s_LanSocket.Close();
        s_Socket = s_LanSocket = null;
        s_PendingRequests.Clear();
        s_Incoming.Clear();
        s_Proxies.Clear();
        s_Later.Clear();
        s_Connecting = false;
        s_StartDonePending = false;
        if (isSinglePlayer)
            ShutdownDone();
    }

    static void ShutdownDone()
    {
        if (!s_ShuttingDown)
            return;
        s_ShuttingDown = false;
        isRunning = false;
        isSinglePlayer = false;
        // The global behaviours go with the middleware's object; they hear nothing more.
        s_Listeners.RemoveAll(l => l == null || l.gameObject == s_Control);
        GameObject control = s_Control;
        s_Control = null;
        if (control != null)
        {
            control.SetActive(false);
            UnityEngine.Object.Destroy(control);
        }
        CallGameStatic("BoltInternal.BoltNetworkInternal_User", "EnvironmentReset");
        Factory.UnregisterAll();
        Action[] done = s_ShutdownDone.ToArray();
        s_ShutdownDone.Clear();
        foreach (Action callback in done)
            callback();
    }

    /// <summary>Stops at once (begun or not), as when the middleware's object goes.</summary>
    internal static void ShutdownImmediate()
    {
        Shutdown();
        ShutdownDone();
    }

    internal static void ControlGone(GameObject control)
    {
        if (control == s_Control)
            ShutdownImmediate();
    }

    static IEnumerable<Type> GlobalBehaviourTypes(BoltNetworkModes mode)
    {
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (Type type in types)
            {
                if (type.IsAbstract || !typeof(GlobalEventListenerBase).IsAssignableFrom(type))
                    continue;
                BoltGlobalBehaviourAttribute attribute = (BoltGlobalBehaviourAttribute)Attribute.GetCustomAttribute(type, typeof(BoltGlobalBehaviourAttribute));
                // Only the attribute's mode is checked, so every matching behaviour is added at
                // start whatever scene is loaded. Bolt also limits a global behaviour to the
                // scenes its attribute lists.
                if (attribute != null && (attribute.Mode & mode) != 0)
                    yield return type;
            }
        }
    }

    static Type FindGameType(string name)
    {
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type type = assembly.GetType(name);
            if (type != null)
                return type;
        }
        return null;
    }

    static void CallGameStatic(string typeName, string method)
    {
        Type type = FindGameType(typeName);
        MethodInfo info = type == null ? null : type.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        if (info != null)
            info.Invoke(null, null);
    }

    /// <summary>Runs the action at the start of the next network frame.</summary>
    internal static void Later(Action action) { s_Later.Add(action); }

    // ---- listeners ----

    internal static void AddGlobalListener(GlobalEventListenerBase listener)
    {
        if (!s_Listeners.Contains(listener))
            s_Listeners.Add(listener);
    }

    internal static void RemoveGlobalListener(GlobalEventListenerBase listener) { s_Listeners.Remove(listener); }

    internal static void ForEachGlobalListener(Action<GlobalEventListenerBase> call)
    {
        foreach (GlobalEventListenerBase listener in s_Listeners.ToArray())
        {
            if (listener == null)
                continue;
            try { call(listener); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    static EntityEventListenerBase[] EntityListeners(BoltEntity entity)
    {
        return entity.GetComponents<EntityEventListenerBase>();
    }

    static void ForEachEntityListener(BoltEntity entity, Action<EntityEventListenerBase> call)
    {
        foreach (EntityEventListenerBase listener in EntityListeners(entity))
        {
            try { call(listener); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    /// <summary>Calls the target's OnEvent overload that takes the event's own type, if it has one.</summary>
    static void Dispatch(Bolt.Event evnt, object target)
    {
        MethodInfo method = target.GetType().GetMethod("OnEvent", new[] { evnt.GetType() });
        if (method == null)
            return;
        try { method.Invoke(target, new object[] { evnt }); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
    }

    // ---- entities ----

    /// <summary>The prefab of an id is the resource named as the id's field of BoltPrefabs.</summary>
    internal static BoltEntity Instantiate(PrefabId prefabId, IProtocolToken token, Vector3 position, Quaternion rotation)
    {
        string name = PrefabName(prefabId);
        // The prefab is found by loading a Resources asset whose name is the matching BoltPrefabs
        // field name, falling back to the id's text. Bolt instead resolves a PrefabId through its
        // own prefab database, so a prefab that is not under a Resources folder throws here.
        GameObject prefab = Resources.Load<GameObject>(name);
        if (prefab == null)
            throw new BoltException("No prefab {0} for {1}", name, prefabId);
        BoltEntity entity = Attach(UnityEngine.Object.Instantiate(prefab, position, rotation), prefabId, token);
        entity.m_Entity.PrefabName = name;
        return entity;
    }

    internal static BoltEntity Instantiate(GameObject prefab, IProtocolToken token, Vector3 position, Quaternion rotation)
    {
        BoltEntity prefabEntity = prefab.GetComponent<BoltEntity>();
        PrefabId prefabId = prefabEntity != null && prefabEntity.m_Entity != null ? prefabEntity.m_Entity.PrefabId : default(PrefabId);
        s_PrefabsByName[prefab.name] = prefab;
        BoltEntity entity = Attach(UnityEngine.Object.Instantiate(prefab, position, rotation), prefabId, token);
        entity.m_Entity.PrefabName = prefab.name;
        return entity;
    }

    static string PrefabName(PrefabId prefabId)
    {
        Type prefabs = FindGameType("BoltPrefabs");
        if (prefabs != null)
        {
            foreach (FieldInfo field in prefabs.GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                if (field.FieldType == typeof(PrefabId) && ((PrefabId)field.GetValue(null)) == prefabId)
                    return field.Name;
            }
        }
        return prefabId.ToString();
    }

    internal static BoltEntity Attach(GameObject go, PrefabId prefabId, IProtocolToken token)
    {
        return Attach(go, prefabId, token, ++s_NextNetworkId, true);
    }

    static BoltEntity Attach(GameObject go, PrefabId prefabId, IProtocolToken token, ulong networkId, bool owner)
    {
        BoltEntity entity = go.GetComponent<BoltEntity>() ?? go.AddComponent<BoltEntity>();
        Bolt.Entity e = new Bolt.Entity
        {
            UnityObject = entity,
            NetworkId = networkId,
            PrefabId = prefabId,
            IsOwner = owner,
            AttachToken = token,
        };
        foreach (EntityEventListenerBase listener in EntityListeners(entity))
        {
            IFactory factory = Factory.GetFactory(listener.StateType);
            if (factory != null)
            {
                e.State = Factory.NewState(factory);
                break;
            }
        }
        entity.m_Entity = e;
        s_Entities.Add(entity);
        ForEachEntityListener(entity, l => l.Initialized());
        ForEachEntityListener(entity, l => l.Attached());
        ForEachGlobalListener(l => l.EntityAttached(entity));
        return entity;
    }

    internal static void Detach(BoltEntity entity)
    {
        if (entity == null || entity.m_Entity == null)
            return;
        if (entity.m_Entity.HasControl)
            ReleaseControl(entity);
        foreach (BoltConnection connection in entity.m_Entity.SentTo)
        {
            UdpPacket packet = Begin(MsgEntityDestroy);
            packet.WriteULong(entity.m_Entity.NetworkId);
            SendTo(connection.RemoteEndPoint, packet);
        }
        ForEachEntityListener(entity, l => l.Detached());
        ForEachGlobalListener(l => l.EntityDetached(entity));
        s_Entities.Remove(entity);
        s_Proxies.Remove(entity.m_Entity.NetworkId);
        entity.m_Entity = null;
    }

    internal static void Destroy(BoltEntity entity)
    {
        if (entity == null)
            return;
        Detach(entity);
        UnityEngine.Object.Destroy(entity.gameObject);
    }

    internal static void TakeControl(BoltEntity entity)
    {
        Bolt.Entity e = entity.m_Entity;
        if (e == null || !e.IsOwner || e.HasControl)
            return;
        e.Controller = null;
        e.HasControl = true;
        ForEachEntityListener(entity, l => l.ControlGained());
        ForEachGlobalListener(l => l.ControlOfEntityGained(entity));
    }

    internal static void ReleaseControl(BoltEntity entity)
    {
        Bolt.Entity e = entity.m_Entity;
        if (e == null || !e.HasControl)
            return;
        e.HasControl = false;
        e.CommandQueue.Clear();
        ForEachEntityListener(entity, l => l.ControlLost());
        ForEachGlobalListener(l => l.ControlOfEntityLost(entity));
    }

    internal static void AssignControl(BoltEntity entity, BoltConnection connection)
    {
        Bolt.Entity e = entity.m_Entity;
        if (e == null || !e.IsOwner)
            return;
        if (e.HasControl)
            ReleaseControl(entity);
        if (e.Controller != null && e.Controller != connection)
            SendControl(e, e.Controller, false);
        e.Controller = connection;
        if (connection != null && e.SentTo.Contains(connection))
            SendControl(e, connection, true);
    }

    internal static void RevokeControl(BoltEntity entity)
    {
        Bolt.Entity e = entity.m_Entity;
        if (e == null)
            return;
        if (e.Controller != null)
            SendControl(e, e.Controller, false);
        e.Controller = null;
    }

    static void SendControl(Bolt.Entity e, BoltConnection connection, bool gained)
    {
        if (s_Socket == null || connection.m_Disconnected)
            return;
        UdpPacket packet = Begin(MsgEntityControl);
        packet.WriteULong(e.NetworkId);
        packet.WriteBool(gained);
        SendTo(connection.RemoteEndPoint, packet);
    }

    /// <summary>
    /// The server sends each entity it owns to every connection that may receive entities, then
    /// its state every third frame; a controller sends the commands it queued.
    /// </summary>
    static void Replicate(BoltEntity entity)
    {
        Bolt.Entity e = entity.m_Entity;
        if (s_Socket == null)
            return;
        if (e.IsOwner && isServer)
        {
            foreach (BoltConnection connection in s_Connections)
            {
                bool inScope = s_Config.scopeMode == ScopeMode.Automatic || e.InScope.Contains(connection);
                if (!connection.m_CanReceiveEntities || !inScope)
                {
                    if (e.SentTo.Remove(connection))
                    {
                        UdpPacket destroy = Begin(MsgEntityDestroy);
                        destroy.WriteULong(e.NetworkId);
                        SendTo(connection.RemoteEndPoint, destroy);
                    }
                    continue;
                }
                // The create message goes out once, when the connection first enters SentTo, and
                // is not sent again if that datagram is lost. Bolt sends lost entity data again.
                if (e.SentTo.Add(connection))
                {
                    UdpPacket create = Begin(MsgEntityCreate);
                    create.WriteULong(e.NetworkId);
                    create.WriteInt(e.PrefabId.Value);
                    create.WriteString(e.PrefabName ?? entity.name);
                    create.WriteVector3(entity.transform.position);
                    create.WriteQuaternion(entity.transform.rotation);
                    Factory.WriteToken(create, e.AttachToken);
                    create.WriteBool(e.Controller == connection);
                    SendTo(connection.RemoteEndPoint, create);
                }
                // Every third network frame the whole state is written with WriteAll, and no
                // datagram is sent again. Bolt sends only changed properties, ordered by priority,
                // and repeats those that were lost.
                if (e.State != null && Frame % 3 == 0)
                {
                    UdpPacket state = Begin(MsgEntityState);
                    state.WriteULong(e.NetworkId);
                    e.State.WriteAll(state);
                    SendTo(connection.RemoteEndPoint, state);
                }
            }
        }
    }

    static void SendCommand(Bolt.Entity e, Command command)
    {
        if (s_Socket == null || Server == null)
            return;
        UdpPacket packet = Begin(MsgCommand);
        packet.WriteULong(e.NetworkId);
        WriteGuid(packet, FactoryOf(command).TypeKey.Guid);
        command.WriteAll(packet);
        SendTo(Server.RemoteEndPoint, packet);
    }

    static void ReceiveEntity(BoltConnection connection, byte kind, UdpPacket packet)
    {
        ulong id = packet.ReadULong();
        BoltEntity entity;
        s_Proxies.TryGetValue(id, out entity);
        switch (kind)
        {
            case MsgEntityCreate:
            {
                if (entity != null || connection != Server)
                    return;
                PrefabId prefabId = new PrefabId(packet.ReadInt());
                string name = packet.ReadString();
                Vector3 position = packet.ReadVector3();
                Quaternion rotation = packet.ReadQuaternion();
                IProtocolToken token = Factory.ReadToken(packet);
                bool control = packet.ReadBool();
                GameObject prefab;
                if (!s_PrefabsByName.TryGetValue(name, out prefab))
                    prefab = Resources.Load<GameObject>(name);
                GameObject go = prefab != null ? UnityEngine.Object.Instantiate(prefab, position, rotation) : new GameObject(name);
                go.transform.position = position;
                go.transform.rotation = rotation;
                entity = Attach(go, prefabId, token, id, false);
                entity.m_Entity.Source = connection;
                entity.m_Entity.PrefabName = name;
                s_Proxies[id] = entity;
                BoltEntity received = entity;
                ForEachGlobalListener(l => l.EntityReceived(received));
                if (control)
                    GainControl(entity);
                break;
            }
            case MsgEntityState:
                if (entity != null && entity.m_Entity.State != null)
                {
                    entity.m_Entity.State.ReadAll(packet);
                    entity.m_Entity.State.PushMecanim();
                }
                break;
            case MsgEntityDestroy:
                if (entity != null)
                    Destroy(entity);
                break;
            case MsgEntityControl:
                if (entity == null)
                    return;
                if (packet.ReadBool())
                    GainControl(entity);
                else
                    ReleaseControl(entity);
                break;
            case MsgCommand:
            {
                BoltEntity owned = s_Entities.Find(x => x.m_Entity != null && x.m_Entity.NetworkId == id);
                if (owned == null || owned.m_Entity.Controller != connection)
                    return;
                Command command = Factory.NewCommand(new UniqueId(ReadGuid(packet)));
                command.ReadAll(packet);
                command.ServerFrame = Frame;
                owned.m_Entity.CommandQueue.Add(command);
                break;
            }
        }
    }

    static void GainControl(BoltEntity entity)
    {
        Bolt.Entity e = entity.m_Entity;
        if (e.HasControl)
            return;
        e.HasControl = true;
        ForEachEntityListener(entity, l => l.ControlGained());
        ForEachGlobalListener(l => l.ControlOfEntityGained(entity));
    }

    // ---- frames ----

    /// <summary>One network frame: reads what arrived, then simulates the entities and runs their commands.</summary>
    internal static void Poll()
    {
        if (!isRunning)
            return;
        if (s_ShuttingDown)
        {
            ShutdownDone();
            return;
        }
        Frame++;
        if (s_StartDonePending)
            StartDone();
        Action[] later = s_Later.ToArray();
        s_Later.Clear();
        foreach (Action action in later)
            action();
        if (Platform != null)
            Platform.NetworkLoopUpdate();
        Receive(s_Socket);
        UpdateTimeouts();
        UpdateLan();
        foreach (BoltEntity entity in s_Entities.ToArray())
        {
            Bolt.Entity e = entity.m_Entity;
            if (e == null || e.IsFrozen)
                continue;
            if (e.IsOwner && e.State != null)
                e.State.PullMecanim();
            if (e.IsOwner)
                ForEachEntityListener(entity, l => l.SimulateOwner());
            if (e.HasControl)
                ForEachEntityListener(entity, l => l.SimulateController());
            Replicate(entity);
            if (e.CommandQueue.Count == 0)
                continue;
            Command[] commands = e.CommandQueue.ToArray();
            e.CommandQueue.Clear();
            foreach (Command command in commands)
            {
                // resetState is always false, and the owner sends no command results back to the
                // controller. In Bolt the controller is corrected with the owner's results and
                // executes again with resetState true.
                ForEachEntityListener(entity, l => l.ExecuteCommand(command, false));
                if (!e.IsOwner)
                    SendCommand(e, command);
                command.MarkExecuted();
                IFactory factory = Factory.GetFactory(command.Meta.TypeId);
                command.Reset();
                if (factory != null)
                    factory.Return(command);
            }
        }
    }

    // ---- connections ----

    internal static void Connect(UdpEndPoint endpoint, IProtocolToken token)
    {
        if (s_Socket == null)
            return;
        s_ConnectingTo = endpoint;
        s_ConnectToken = token;
        s_Connecting = true;
        s_ConnectStarted = Now;
        UdpPacket packet = Begin(MsgConnectRequest);
        Factory.WriteToken(packet, token);
        // The request is sent once. If it is lost, the attempt only ends with ConnectFailed after
        // connectionTimeout, whereas Bolt repeats connect requests at intervals before giving up.
        SendTo(endpoint, packet);
        ForEachGlobalListener(l => l.ConnectAttempt(endpoint, token));
    }

    internal static void Accept(UdpEndPoint endpoint, IProtocolToken token)
    {
        if (!s_PendingRequests.Remove(endpoint))
            return;
        BoltConnection connection = new BoltConnection(endpoint) { m_LastReceived = Now };
        s_Connections.Add(connection);
        UdpPacket packet = Begin(MsgAccept);
        Factory.WriteToken(packet, token);
        packet.WriteString(Scene ?? string.Empty);
        SendTo(endpoint, packet);
        ForEachGlobalListener(l => l.Connected(connection));
    }

    internal static void Refuse(UdpEndPoint endpoint, IProtocolToken token)
    {
        s_PendingRequests.Remove(endpoint);
        UdpPacket packet = Begin(MsgRefuse);
        Factory.WriteToken(packet, token);
        SendTo(endpoint, packet);
    }

    internal static void Disconnect(BoltConnection connection, IProtocolToken token, bool tellPeer)
    {
        if (connection.m_Disconnected)
            return;
        if (tellPeer && s_Socket != null)
        {
            UdpPacket packet = Begin(MsgDisconnect);
            Factory.WriteToken(packet, token);
            SendTo(connection.RemoteEndPoint, packet);
        }
        connection.m_Disconnected = true;
        if (!tellPeer)
            connection.DisconnectToken = token;
        s_Connections.Remove(connection);
        if (connection == Server)
            Server = null;
        foreach (BoltEntity entity in s_Entities.ToArray())
        {
            if (entity.m_Entity == null)
                continue;
            entity.m_Entity.SentTo.Remove(connection);
            entity.m_Entity.InScope.Remove(connection);
            if (entity.m_Entity.Controller == connection)
                entity.m_Entity.Controller = null;
            if (entity.m_Entity.Source == connection)
                Destroy(entity);
        }
        // This end's own disconnect is heard on the next network frame, as the middleware's socket thread reports it (the
        // game drops connections while it goes through its list of them); a stop clears that frame's work, so no
        // listener hears of a connection after BoltShutdownBegin.
        if (tellPeer)
            Later(() => ForEachGlobalListener(l => l.Disconnected(connection)));
        else
            ForEachGlobalListener(l => l.Disconnected(connection));
    }

    internal static UdpChannelName CreateStreamChannel(string name)
    {
        s_Channels.Add(name);
        return new UdpChannelName(s_Channels.Count, name);
    }

    /// <summary>Sends a block of bytes on a channel, in numbered pieces that fit a datagram, delivered in order.</summary>
    internal static void SendStream(BoltConnection connection, UdpChannelName channel, byte[] data)
    {
        if (connection == null || connection.m_Disconnected || s_Socket == null)
            return;
        int offset = 0;
        do
        {
            int count = Math.Min(StreamPiece, data.Length - offset);
            UdpPacket packet = Begin(MsgStream);
            packet.WriteUInt(connection.m_StreamOutFirst + (uint)connection.m_StreamOut.Count);
            packet.WriteInt(channel.Id);
            packet.WriteInt(data.Length);
            packet.WriteInt(offset);
            packet.WriteInt(count);
            packet.WriteByteArray(data, offset, count);
            connection.m_StreamOut.Add(packet);
            offset += count;
        }
        while (offset < data.Length);
        SendStreamPieces(connection);
    }

    /// <summary>Sends the pieces that fit the window and are not sent yet; all again when none was acknowledged for a while.</summary>
    static void SendStreamPieces(BoltConnection connection)
    {
        uint now = Now;
        if (now - connection.m_StreamSentAt > StreamResend)
            connection.m_StreamSent = 0;
        int bytes = 0;
        for (int i = 0; i < connection.m_StreamOut.Count && bytes < StreamWindow; i++)
        {
            bytes += connection.m_StreamOut[i].Size;
            if (i < connection.m_StreamSent)
                continue;
            if (i == 0)
                connection.m_StreamSentAt = now;
            SendTo(connection.RemoteEndPoint, connection.m_StreamOut[i]);
            connection.m_StreamSent = i + 1;
        }
    }

    // ---- events ----

    internal static void Send(Bolt.Event evnt)
    {
        if (evnt.TargetEntity != null)
        {
            // Entity events reach the listeners of the entity in this process when its targets take in the owner (which
            // raised it) and, if they name it, this process's control of the entity.
            BoltEntity entity = evnt.TargetEntity.UnityObject;
            // Entity events are only dispatched to listeners in this process and never leave it.
            // In Bolt they are sent over the network to the owner, controller and proxies that the
            // targets name.
            if (entity != null && ReachesOwner(evnt.TargetEntity, (EntityTargets)evnt.Targets))
                foreach (EntityEventListenerBase listener in EntityListeners(entity))
                    Dispatch(evnt, listener);
            return;
        }

        bool local, remote;
        List<BoltConnection> to = new List<BoltConnection>(s_Connections);
        if (Server != null)
            to.Add(Server);
        switch (evnt.Targets)
        {
            case (byte)GlobalTargets.Everyone: local = true; remote = true; break;
            case (byte)GlobalTargets.Others: local = false; remote = true; break;
            case (byte)GlobalTargets.OnlyServer: local = isServer; remote = !isServer; break;
            case (byte)GlobalTargets.AllClients: local = isClient || isServer; remote = isServer; break;
            case (byte)GlobalTargets.OnlyClients:
            case (byte)GlobalTargets.OnlyReplicas: local = isClient; remote = isServer; break;
            case (byte)GlobalTargets.OnlySimulation: local = isServer; remote = !isServer; break;
            case Bolt.Event.TargetConnection_:
                local = false;
                remote = true;
                to = new List<BoltConnection> { evnt.TargetConnection };
                break;
            default: local = true; remote = false; break;
        }
        if (remote && s_Socket != null)
        {
            foreach (BoltConnection connection in to)
            {
                if (connection == null || connection.m_Disconnected)
                    continue;
                // Each global event is one datagram that is never sent again. Bolt delivers global
                // events reliably.
                UdpPacket packet = Begin(MsgEvent);
                WriteGuid(packet, ((IFactory)FactoryOf(evnt)).TypeKey.Guid);
                packet.WriteByte(evnt.Targets);
                evnt.WriteAll(packet);
                SendTo(connection.RemoteEndPoint, packet);
            }
        }
        if (local)
            ForEachGlobalListener(l => Dispatch(evnt, l));
    }

    static bool ReachesOwner(Bolt.Entity e, EntityTargets targets)
    {
        switch (targets)
        {
            case EntityTargets.EveryoneExceptOwner:
            case EntityTargets.EveryoneExceptOwnerAndController:
            case EntityTargets.EveryoneElse: return false;
            case EntityTargets.EveryoneExceptController: return !e.HasControl;
            case EntityTargets.OnlyController: return e.HasControl;
            default: return true;
        }
    }

    static IFactory FactoryOf(NetworkObj obj) { return Factory.GetFactory(obj.Meta.TypeId); }

    // ---- LAN sessions ----

    internal static void SetHostInfo(string hostName, IProtocolToken token) { s_HostName = hostName; }

    static void UpdateLan()
    {
        if (isSinglePlayer || s_Socket == null)
            return;
        if (isServer)
        {
            if (LanBroadcast && s_LanSocket == null)
            {
                try
                {
                    s_LanSocket = (Platform ?? new DotNetPlatform()).CreateBroadcastSocket(default(UdpEndPoint));
                    s_LanSocket.Bind(new UdpEndPoint(UdpIPv4Address.Parse(s_Config.lanBroadcastAddress), s_Config.lanBroadcastPort));
                }
                catch (Exception e)
                {
                    Debug.LogWarning("LAN session port not available: " + e.Message);
                    s_LanSocket = null;
                    LanBroadcast = false;
                }
            }
            else if (!LanBroadcast && s_LanSocket != null)
            {
                s_LanSocket.Close();
                s_LanSocket = null;
            }
            Receive(s_LanSocket);
        }
        else if (isClient && LanBroadcast && Time.time >= s_NextLanQuery)
        {
            s_NextLanQuery = Time.time + 1f;
            Guid[] gone = s_Sessions.Values.Where(s => (DateTime.UtcNow - s.LastSeen).TotalSeconds > LanSessionTimeout).Select(s => s.Id).ToArray();
            foreach (Guid id in gone)
                s_Sessions.Remove(id);
            if (gone.Length > 0)
                ListSessions();
            SendTo(new UdpEndPoint(UdpIPv4Address.Parse(s_Config.lanBroadcastAddress), s_Config.lanBroadcastPort), Begin(MsgSessionQuery));
        }
    }

    // ---- time-outs ----

    static uint Now { get { return (Platform ?? s_Clock).GetPrecisionTime(); } }
    static readonly UdpPlatform s_Clock = new DotNetPlatform();

    /// <summary>
    /// Connections say they are alive each second; one not heard from within the connection
    /// time-out is disconnected, and a connect attempt not answered within it fails. Stream pieces go on.
    /// </summary>
    static void UpdateTimeouts()
    {
        if (s_Socket == null)
            return;
        uint now = Now;
        if (s_Connecting && now - s_ConnectStarted > s_Config.connectionTimeout)
        {
            s_Connecting = false;
            UdpEndPoint endpoint = s_ConnectingTo;
            IProtocolToken token = s_ConnectToken;
            ForEachGlobalListener(l => l.ConnectFailed(endpoint, token));
        }
        List<BoltConnection> all = new List<BoltConnection>(s_Connections);
        if (Server != null)
            all.Add(Server);
        bool keepAlive = now >= s_NextKeepAlive;
        if (keepAlive)
            s_NextKeepAlive = now + 1000;
        foreach (BoltConnection connection in all)
        {
            if (keepAlive)
            {
                connection.BitsPerSecondIn = connection.m_BytesIn * 8;
                connection.BitsPerSecondOut = connection.m_BytesOut * 8;
                connection.m_BytesIn = connection.m_BytesOut = 0;
            }
            if (now - connection.m_LastReceived > s_Config.connectionTimeout)
                Disconnect(connection, null, false);
            else if (keepAlive)
            {
                UdpPacket ping = Begin(MsgKeepAlive);
                ping.WriteUInt(now);
                SendTo(connection.RemoteEndPoint, ping);
            }
            if (!connection.m_Disconnected)
                SendStreamPieces(connection);
        }
    }

    // ---- datagrams ----

    static UdpPacket Begin(byte kind)
    {
        UdpPacket packet = new UdpPacket();
        packet.WriteByte(kind);
        return packet;
    }

    static void WriteGuid(UdpPacket packet, Guid guid)
    {
        byte[] bytes = guid.ToByteArray();
        packet.WriteByteArray(bytes, 0, bytes.Length);
    }

    static Guid ReadGuid(UdpPacket packet) { return new Guid(packet.ReadByteArray(16)); }

    static void SendTo(UdpEndPoint endpoint, UdpPacket packet)
    {
        // A single-player host has no socket and no peers.
        if (s_Socket == null)
            return;
        s_Socket.SendTo(packet.ByteBuffer, packet.Size, endpoint);
        BoltConnection connection = FindConnection(endpoint);
        if (connection != null)
            connection.m_BytesOut += packet.Size;
    }

    static void Receive(UdpPlatformSocket socket)
    {
        if (socket == null)
            return;
        UdpEndPoint from = default(UdpEndPoint);
        int size;
        while (isRunning && !s_ShuttingDown && (size = socket.RecvFrom(s_Receive, ref from)) > 0)
        {
            byte[] copy = new byte[size];
            Buffer.BlockCopy(s_Receive, 0, copy, 0, size);
            try { Handle(from, new UdpPacket(copy, size)); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    static BoltConnection FindConnection(UdpEndPoint endpoint)
    {
        if (Server != null && Server.RemoteEndPoint == endpoint)
            return Server;
        return s_Connections.Find(c => c.RemoteEndPoint == endpoint);
    }

    static void Handle(UdpEndPoint from, UdpPacket packet)
    {
        byte kind = packet.ReadByte();
        BoltConnection connection = FindConnection(from);
        if (connection != null)
        {
            connection.m_LastReceived = Now;
            connection.m_BytesIn += packet.Size;
        }
        switch (kind)
        {
            case MsgConnectRequest:
            {
                if (!isServer || connection != null)
                    return;
                IProtocolToken token = Factory.ReadToken(packet);
                s_PendingRequests.Add(from);
                if (s_Config.serverConnectionAcceptMode == BoltConnectionAcceptMode.Auto)
                    Accept(from, null);
                else
                    ForEachGlobalListener(l => l.ConnectRequest(from, token));
                break;
            }
            case MsgAccept:
            {
                if (!isClient || Server != null || from != s_ConnectingTo)
                    return;
                s_Connecting = false;
                Factory.ReadToken(packet);
                string scene = packet.ReadString();
                Server = new BoltConnection(from) { m_LastReceived = Now };
                ForEachGlobalListener(l => l.Connected(Server));
                if (scene != string.Empty)
                    UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
                break;
            }
            case MsgRefuse:
            {
                if (!isClient || from != s_ConnectingTo)
                    return;
                s_Connecting = false;
                IProtocolToken token = Factory.ReadToken(packet);
                ForEachGlobalListener(l => l.ConnectRefused(from, token));
                break;
            }
            case MsgDisconnect:
                if (connection != null)
                    Disconnect(connection, Factory.ReadToken(packet), false);
                break;
            case MsgStream:
            {
                if (connection == null)
                    return;
                // A piece is taken in once and in order; the answer names the next one wanted.
                bool next = packet.ReadUInt() == connection.m_StreamIn;
                if (next)
                    connection.m_StreamIn++;
                UdpPacket ack = Begin(MsgStreamAck);
                ack.WriteUInt(connection.m_StreamIn);
                SendTo(from, ack);
                if (!next)
                    return;
                int channel = packet.ReadInt();
                int total = packet.ReadInt();
                int offset = packet.ReadInt();
                byte[] piece = packet.ReadByteArray(packet.ReadInt());
                byte[] data = Join(from + "/" + channel, total, offset, piece);
                if (data != null)
                {
                    UdpStreamData stream = new UdpStreamData { Channel = new UdpChannelName(channel, s_Channels[channel - 1]), Data = data };
                    ForEachGlobalListener(l => l.StreamDataReceived(connection, stream));
                }
                break;
            }
            case MsgEvent:
            {
                if (connection == null)
                    return;
                UniqueId key = new UniqueId(ReadGuid(packet));
                byte targets = packet.ReadByte();
                Bolt.Event evnt = Factory.NewEvent(key);
                evnt.ReadAll(packet);
                evnt.Targets = targets;
                evnt.RaisedBy = connection;
                ForEachGlobalListener(l => Dispatch(evnt, l));
                // The server hands on what one client sends to every client.
                if (isServer && (targets == (byte)GlobalTargets.Everyone || targets == (byte)GlobalTargets.Others))
                {
                    foreach (BoltConnection other in s_Connections)
                    {
                        if (other == connection)
                            continue;
                        UdpPacket forward = Begin(MsgEvent);
                        WriteGuid(forward, key.Guid);
                        forward.WriteByte(targets);
                        evnt.WriteAll(forward);
                        SendTo(other.RemoteEndPoint, forward);
                    }
                }
                break;
            }
            case MsgStreamAck:
                if (connection != null)
                {
                    uint wanted = packet.ReadUInt();
                    while (connection.m_StreamOut.Count > 0 && (int)(wanted - connection.m_StreamOutFirst) > 0)
                    {
                        connection.m_StreamOut.RemoveAt(0);
                        connection.m_StreamOutFirst++;
                        connection.m_StreamSent = Math.Max(0, connection.m_StreamSent - 1);
                        connection.m_StreamSentAt = Now;
                    }
                    SendStreamPieces(connection);
                }
                break;
            case MsgKeepAlive:
                if (connection != null)
                {
                    UdpPacket answer = Begin(MsgKeepAliveAnswer);
                    answer.WriteUInt(packet.ReadUInt());
                    SendTo(from, answer);
                }
                break;
            case MsgKeepAliveAnswer:
                if (connection != null)
                    connection.PingNetwork = (Now - packet.ReadUInt()) / 1000f;
                break;
            case MsgEntityCreate:
            case MsgEntityState:
            case MsgEntityDestroy:
            case MsgEntityControl:
            case MsgCommand:
                if (connection != null)
                    ReceiveEntity(connection, kind, packet);
                break;
            case MsgSessionQuery:
            {
                if (!isServer || !LanBroadcast || s_HostName == null)
                    return;
                UdpPacket info = Begin(MsgSessionInfo);
                WriteGuid(info, s_SessionId);
                info.WriteString(s_HostName);
                info.WriteUShort(s_Socket.EndPoint.Port);
                info.WriteInt(s_Connections.Count);
                info.WriteInt(s_Config.serverConnectionLimit);
                s_LanSocket.SendTo(info.ByteBuffer, info.Size, from);
                break;
            }
            case MsgSessionInfo:
            {
                if (!isClient)
                    return;
                UdpSession session = new UdpSession
                {
                    Id = ReadGuid(packet),
                    HostName = packet.ReadString(),
                    Source = UdpSessionSource.Local,
                };
                session.LanEndPoint = new UdpEndPoint(from.Address, packet.ReadUShort());
                session.ConnectionsCurrent = packet.ReadInt();
                session.ConnectionsMax = packet.ReadInt();
                session.LastSeen = DateTime.UtcNow;
                s_Sessions[session.Id] = session;
                ListSessions();
                break;
            }
        }
    }

    static void ListSessions()
    {
        Map<Guid, UdpSession> list = new Map<Guid, UdpSession>(new Dictionary<Guid, UdpSession>(s_Sessions));
        ForEachGlobalListener(l => l.SessionListUpdated(list));
    }

    /// <summary>Joins the pieces of a stream block; returns the block once all of it is in.</summary>
    static byte[] Join(string key, int total, int offset, byte[] piece)
    {
        if (offset == 0 && piece.Length == total)
            return piece;
        List<byte[]> pieces;
        if (!s_Incoming.TryGetValue(key, out pieces))
            s_Incoming[key] = pieces = new List<byte[]>();
        pieces.Add(piece);
        int have = pieces.Sum(p => p.Length);
        if (have < total)
            return null;
        s_Incoming.Remove(key);
        byte[] data = new byte[total];
        int at = 0;
        foreach (byte[] p in pieces)
        {
            Buffer.BlockCopy(p, 0, data, at, p.Length);
            at += p.Length;
        }
        return data;
    }
}

/// <summary>Runs the middleware's frame each engine frame.</summary>
internal class BoltPoll : MonoBehaviour
{
    /// <summary>
    /// This runs once per rendered frame, so config.framesPerSecond has no effect on how often
    /// network frames run. Bolt steps its network frames from FixedUpdate.
    /// </summary>
    void Update() { BoltCore.Poll(); }

    // The middleware stops at once when its object goes.
    void OnDisable() { BoltCore.ControlGone(gameObject); }
}
