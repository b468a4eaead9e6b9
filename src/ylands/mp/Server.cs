/*
 * Server side of a session on the Bolt network layer. It screens connection requests, turns
 * accepted ones into slot-indexed client connections, and sends each joining client its player id,
 * a chunked snapshot of the save and then a stream of world updates. A request passes through
 * ConnectRequest, which parks it in a pending list, and then Connected, which moves it into
 * _connectionMap and _connections and either gives it an existing character through
 * AddRemotePlayer or asks the client to pick one. Client messages on the aux stream are queued by
 * StreamDataReceived and run only when ProcessIncomingMessages is called, while
 * SendWorldUpdatesToClients drains each remote queue into one packet. The static Instance is set
 * in BoltStartDone and cleared in BoltShutdownBegin, and SetGameState must supply _state before
 * clients connect.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using Bolt;
using LitJson;
using UdpKit;
using UnityEngine;
using ylands.persistence;

#endregion

#region Namespace

namespace ylands.mp
{
    /// <summary>
    /// Bolt creates this behaviour only when the network runs in server mode, so every handler
    /// below runs on the host.
    /// </summary>
    [BoltGlobalBehaviour(BoltNetworkModes.Server)]
    public class Server : GlobalEventListener
    {
        /// <summary>
        /// A request that passed ConnectRequest and waits for Bolt's Connected callback. Connected
        /// finds it again by Endpoint, takes the SelrovelId from Token and keeps UtcJoin as the
        /// connection's join time.
        /// </summary>
        private class AcceptedConnectionInfo
        {
            /// <summary>
            /// ConnectRequest drops the entry once this is more than five seconds old. The session
            /// length reported to analytics on leave is also counted from this time.
            /// </summary>
            public DateTime UtcJoin;
            public ConnectionRequestToken Token;
            public UdpEndPoint Endpoint;
        }

        private struct ClientRequestData
        {
            public ServerToClientConnection Source;
            public ClientToServerMessage Request;
        }

        /// <summary>
        /// Size of _connectionMap and so the number of slot indices. The player limit actually
        /// checked on connect is the session's mMaxConcurrentPlayers.
        /// </summary>
        public const Int32 kMaxConnections = 16;

        /// <summary>
        /// Current game state. 
        /// This gets instantiated when the scenario is loaded.
        /// </summary>
        private GameState _state;

        /// <summary>
        /// When replicating the game state, replace the scenario with an empty one
        /// because we have serialized the settings so the join 
        /// client doesn't need the contents here.
        /// </summary>
        private ScenarioSaveData _replicateScenarioData;
        /// <summary>
        /// Serialized form of _replicateScenarioData. Both are built on the first
        /// GetSaveBytesToReplicate call and reused by each later join.
        /// </summary>
        private byte[] _replicateScenarioBytes;

        /// <summary>
        /// Static instance of the server, this allows other not yet refactored 
        /// parts of the code to access the state without reference.
        /// </summary>
        public static Server Instance { get; private set; }

        public GameState State
        {
            get { return _state; }
        }

        /// <summary>
        /// The pool of available client connections.
        /// Size = kMaxConnections.
        /// When a client joins, it is allocated a free slot.
        /// Index 0 is reserved for the local client.
        /// </summary>
        private readonly ServerToClientConnection[] _connectionMap = new ServerToClientConnection[kMaxConnections];

        /// <summary>
        /// The clients connected (non null _connectionMap entries).
        /// </summary>
        private readonly List<ServerToClientConnection> _connections = new List<ServerToClientConnection>();

        /// <summary>
        /// Before a client is "connected", it is placed in this list with a timestamp.
        /// If it doesn't arrive in time, is removed from the list.
        /// </summary>
        private readonly List<AcceptedConnectionInfo> _acceptedButNotConnected = 
            new List<AcceptedConnectionInfo>();

        /// <summary>
        /// This is the live list, not a copy. It includes the local connection once
        /// CreateLocalConnection ran, so code that sends over the network skips entries with
        /// IsLocal set.
        /// </summary>
        public List<ServerToClientConnection> Connections
        {
            get { return _connections; }
        }

        /// <summary>
        /// The index picks the slot and the version must match too. An id kept from a client that
        /// left therefore returns null even after a new client reuses the slot, as long as the new
        /// random version differs.
        /// </summary>
        public ServerToClientConnection GetConnection(ServerToClientConnectionId id)
        {
            var conn = _connectionMap[id.Index];
            if (conn != null && conn.Id.Version == id.Version)
            {
                return conn;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Slot 0 can also go to a remote client in Connected when no local connection took it, so
        /// IsLocal is checked as well.
        /// </summary>
        public ServerToClientConnection GetLocalConnection()
        {
            if (_connectionMap[0] != null && _connectionMap[0].IsLocal)
            {
                return _connectionMap[0];
            }

            return null;
        }

        /// <summary>
        /// Counts requests accepted by ConnectRequest whose Connected callback has not come yet.
        /// Stale entries are pruned only by the next ConnectRequest, so this count can include
        /// them.
        /// </summary>
        public Int32 nPendingConnections
        {
            get { return _acceptedButNotConnected.Count; }
        }
        
        /// <summary>
        /// Free-form store keyed by any object. For a missing key GetUserData gives null when T is
        /// a reference type, while for a value type unboxing that null throws.
        /// </summary>
        private Dictionary<object, object> _userdata = new Dictionary<object, object>();

        /// <summary>
        /// Each event starts with an empty handler, so the class raises them without null checks.
        /// </summary>
        public event Action<ServerToClientConnection> OnConnected = (a) => { };
        public event Action<ServerToClientConnection> OnDisconnected = (a) => { };
        public event Action<ServerToClientConnection, Player> OnPlayerControlGained = (a, b) => { };
        public event Action<ServerToClientConnection, Player> OnPlayerControlLost = (a, b) => { };
        
        public object SetUserData(object key, object Data)
        {
            return _userdata[key] = Data;
        }
        public void RemoveUserData(object key)
        {
            _userdata.Remove(key);
        }
        public T GetUserData<T>(object key)
        {
            object val;
            _userdata.TryGetValue(key, out val);
            return (T)val;
        }

        /// <summary>
        /// Must run before any other connection is added, because the local player takes slot 0
        /// with version 1. It has no Bolt connection and no streams, and unlike remote clients it
        /// receives world updates from the start.
        /// </summary>
        public ServerToClientConnection CreateLocalConnection(
            String selrovelId, Queue<WorldUpdate> updates)
        {
            if (_connections.Count > 0)
            {
                throw new Exception("Local player must be the fist one to add");
            }

            ServerToClientConnection conn = new ServerToClientConnection(
                server: this,
                connectionId: new ServerToClientConnectionId(index: 0, version: 1),
                selrovelId: selrovelId,
                connection: null,
                wuQueue: updates,
                joinUtc: DateTime.UtcNow,
                msgStream: null,
                wuStream: null);

            conn.ReceiveWorldUpdates = true;

            _connectionMap[0] = conn;
            _connections.Add(conn);

            return conn;
        }

        /// <summary>
        /// Most handlers read _state without a null check, and only OnEvent guards it. This must
        /// therefore be set before clients connect.
        /// </summary>
        public void SetGameState(GameState state)
        {
            _state = state;
        }

        /// <summary>
        /// Only traffic on the aux message channel is handled here; data on other channels is
        /// passed over.
        /// </summary>
        public override void StreamDataReceived(BoltConnection connection, UdpStreamData data)
        {
            if (!data.Channel.Equals(CommonLogic.Instance.AuxMessageChannelName))
            {
                return;
            }

            ServerToClientConnection conn = ServerToClientConnection.GetFrom(connection);

            // Assemble packet. Data.Data is guaranteed to be complete.
            conn.AuxMessageStream.ReceivePacket(data.Data);

            // ReceivePacket may leave zero or several whole packets queued, and this loop consumes
            // all of them.
            var packetQueue = conn.AuxMessageStream.IncomingPackets;

            for (; packetQueue.Count > 0;)
            {
                ArraySegment<Byte> bytes = packetQueue.Dequeue();
                int packetEnd = bytes.Offset + bytes.Count;
                // One shared deserializer is reset for each packet and reads every message in it.
                BinaryDeserializer de = Utility.Deserializer;
                de.Reset(bytes);

                // A packet may have multiple messages packed together.
                while (de.Position != packetEnd)
                {
                    // Anything that fails to read is logged and the rest of that packet is
                    // skipped, including a message whose cast to ClientToServerMessage fails.
                    // Later packets in the queue are still read.
                    try
                    {
                        Message msg = Message.Read(de);
                        AddClientRequest(conn, (ClientToServerMessage)msg);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                        break;
                    }
                }
            }
        }

        // Request is restricted to ClientToServerMessage class to force message 
        // types at compile type to be correct. This is necessary for custom 
        // serialization code to be also generated at compile time.
        public void AddClientRequest(ServerToClientConnection client, ClientToServerMessage request)
        {
            // Requests are only queued here. They run in arrival order when
            // ProcessIncomingMessages is next called.
            _clientRequests.Add(Tuple.Create(client, request));
        }

        /// <summary>
        /// Entities attached in the Bolt scene, together with their units.
        /// </summary>
        private List<Tuple<BoltEntity, Unit>> _attachedEntities =
            new List<Tuple<BoltEntity, Unit>>();

        /// <summary>
        /// Only entities spawned with a SpawnPayloadToken are tracked, as AssignCharacterControl
        /// spawns them. The token's EntityId names the unit whose root position later decides the
        /// entity's replication scope.
        /// </summary>
        public override void EntityAttached(BoltEntity entity)
        {
            SpawnPayloadToken token = entity.attachToken as SpawnPayloadToken;

            if (token != null)
            {
                Unit entityUnit = (Unit)_state.World.GetEntity(token.EntityId);
                _attachedEntities.Add(Tuple.Create(entity, entityUnit));
            }
        }

        /// <summary>
        /// The first matching pair is removed and the method returns at once, so the reordering
        /// from the removal never affects the search.
        /// </summary>
        public override void EntityDetached(BoltEntity entity)
        {
            for (Int32 i = 0; i < _attachedEntities.Count; i++)
            {
                if (entity == _attachedEntities[i]._1)
                {
                    _attachedEntities.RemoveAtViaEndSwap(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Checks run in this order and the first failure refuses: no network visibility, a token
        /// that is not a ConnectionRequestToken, a banned id, a wrong password, no free slot, and
        /// finally a SelrovelId already connected or pending.
        /// </summary>
        public override void ConnectRequest(UdpEndPoint endpoint, IProtocolToken token)
        {
            DateTime now = DateTime.UtcNow;

            // Remove (unaccepted by low level client) stale connecting requests
            for (Int32 i = 0; i < _acceptedButNotConnected.Count; )
            {
                // The index advances only when nothing was removed, because after a removal
                // position i holds a different entry that must be checked too.
                if ((now - _acceptedButNotConnected[i].UtcJoin).TotalSeconds > 5.0)
                {
                    _acceptedButNotConnected.RemoveAtViaEndSwap(i);
                }
                else
                {
                    i++;
                }
            }

            try // General catch-all
            {
                // A session with visibility NONE refuses every request and answers with the
                // TooManyPlayers error code.
                if (_state.Settings.mNetworkVisibility == NetworkGameVisibility.NONE)
                {
                    BoltNetwork.Refuse(
                        endpoint: endpoint,
                        token: new ConnectionResponseToken(
                            ConnectionError.TooManyPlayers));

                    Debug.LogFormat("No network visibility: refusing {0}", endpoint);

                    return;
                }

                ConnectionRequestToken requestToken = token as ConnectionRequestToken;
                if (requestToken == null)
                {
                    BoltNetwork.Refuse(
                        endpoint: endpoint,
                        token: new ConnectionResponseToken(
                            ConnectionError.InvalidConnectionRequest));

                    Debug.LogFormat("Invalid connection request payload of type '{0}' from {1}",
                        token != null ? token.GetType().Name : "<null>", endpoint);

                    return;
                }

                // The ban list is read from disk on every request. A line bans the request when it
                // contains the requesting SelrovelId anywhere within it.
                String banlistPath = YSaveManager.RootSaveFolder + "/banlist.txt";

                if (System.IO.File.Exists(banlistPath))
                {
                    String[] banlist = System.IO.File.ReadAllLines(banlistPath);

                    for (Int32 banIt = 0; banIt < banlist.Length; ++banIt)
                    {
                        if (banlist[banIt].Contains(requestToken.SelrovelId))
                        {
                            BoltNetwork.Refuse(
                                endpoint: endpoint,
                                token: new ConnectionResponseToken(
                                    ConnectionError.SelrovelIdBanned));

                            Debug.LogFormat("Player {0} is banned.", endpoint);

                            return;
                        }
                    }
                }

                // The password is compared only when the settings mark the session as protected,
                // and the token's password must equal it exactly.
                if (_state.Settings.IsMpPasswordProtected())
                {
                    String mpPass = _state.Settings.mMpPassword;
                    if (mpPass != requestToken.Password)
                    {
                        BoltNetwork.Refuse(
                            endpoint: endpoint,
                            token: new ConnectionResponseToken(
                                ConnectionError.BadPassword));

                        Debug.LogFormat("Invalid connection request password from {0}",
                            endpoint);

                        return;
                    }
                }

                // Pending requests count against the limit, as do existing connections, the host's
                // local one included. For example, with a limit of 8, 5 connections and 2 pending
                // leave 1 free slot and the request is accepted. A further request that arrives
                // before any of them connects finds 0 and is refused.
                Int32 nAvailablePlayerSlots = _state.Settings.mMaxConcurrentPlayers
                    - _connections.Count - _acceptedButNotConnected.Count;

                if (nAvailablePlayerSlots < 1)
                {
                    BoltNetwork.Refuse(
                        endpoint: endpoint,
                        token: new ConnectionResponseToken(
                            ConnectionError.TooManyPlayers));

                    Debug.LogFormat("Connection request arrived at maximum player count '{0}' from {1}",
                        nAvailablePlayerSlots, endpoint);

                    return;
                }

                // A SelrovelId may be in the session only once, whether it is connected or still
                // pending.
                if (_connections.Find(x => x.SelrovelId == requestToken.SelrovelId)
                    != null ||
                    _acceptedButNotConnected.Find(x => x.Token.SelrovelId == requestToken.SelrovelId)
                    != null)
                {
                    BoltNetwork.Refuse(
                        endpoint: endpoint,
                        token: new ConnectionResponseToken(
                            ConnectionError.SelrovelIdAlreadyInSession));

                    Debug.LogFormat("Connection request with duplicate SelrovelId '{0}' from '{1}'",
                        requestToken.SelrovelId, endpoint);

                    return;
                }

                // UtcJoin reuses the time taken at the start of this call, so the five second
                // expiry counts from this request.
                AcceptedConnectionInfo acceptedInfo = new AcceptedConnectionInfo()
                {
                    Token = requestToken,
                    Endpoint = endpoint,
                    UtcJoin = now
                };

                // Accept request and increase added counter. 
                // Connection is not yet created since the client might never connect.
                _acceptedButNotConnected.Add(acceptedInfo);

                BoltNetwork.Accept(endpoint: endpoint,
                    token: new ConnectionResponseToken(ConnectionError.Ok));
            }
            catch (Exception ex)
            {
                // Any exception above, including one from reading the ban list, ends in an
                // UnknownError refusal, so the request still gets an answer.
                Debug.LogErrorFormat("Exception during ConnectionAccept");
                Debug.LogException(ex);

                BoltNetwork.Refuse(
                    endpoint: endpoint,
                    token: new ConnectionResponseToken(
                        ConnectionError.UnknownError));
            }
        }
        /// <summary>
        /// Gives the connection control of its player's Bolt entity, spawning one first when the
        /// player has no game object yet. It then resends water simulation time and game time to
        /// clients.
        /// </summary>
        public static void AssignCharacterControl(
                ServerToClientConnection sender)
        {
            Player player = sender.Player;

            if (sender.Player.GO == null)
            {
                // The token carries the player's Uid, which EntityAttached uses to pair the new
                // Bolt entity with this player.
                BoltEntity entity = BoltNetwork.Instantiate(
                    BoltPrefabs.Actor_Unisex,
                    new SpawnPayloadToken()
                    {
                        EntityId = player.Uid
                    });

                // Temporarily enable Bolt GO factory 
                // since it will be needed by UAssignGO
                player.GOFactory = new MockEntityGameObjectFactory(
                    entity.gameObject);

                // UAssignGO takes its game object from the player's factory. The mock factory
                // returns the object Bolt just spawned and leaves its destruction to Bolt, and the
                // default factory is restored right after.
                player.UAssignGO();

                // Restore default GO factory
                player.GOFactory = BoltSpawnDelegator.Instance;
            }

            // Bolt needs this to transmit Entities
            if (!sender.IsLocal)
            {
                // Connected switched entity reception off for each remote client. It is turned on
                // here, once the client controls a character.
                sender.Connection.SetCanReceiveEntities(true);
            }

            // Bolt entity of the future control target
            BoltEntity targetEntity = player.BoltScript;

            // Actually assign the new entity.
            sender.AssumeControl(targetEntity);

            player.OnControlStateChanged(player);
            
            CSingleton<WaterSimulationTime>.Instance.SynchronizeWithClients();

            // Game time goes out as a world update, which reaches a remote client only after its
            // ReceiveWorldUpdates is on.
            WorldUpdate.Dispatch(new WuSyncGameTime
            {
                GameSeconds = player.World.GameTimeSeconds,
                GameTimeScale = player.World.GameTimeScale
            });
        }

        /// <summary>
        /// Pairs the Bolt connection with the request ConnectRequest accepted, matched by remote
        /// endpoint. The slot is the first null entry of _connectionMap, and the version is a
        /// random number from 0 to 65534, so GetConnection can tell this client from an earlier one
        /// in the same slot.
        /// </summary>
        public override void Connected(BoltConnection connection)
        {
            // Find info on connection accepted previously
            AcceptedConnectionInfo acceptedConn = _acceptedButNotConnected
                .Find(x => x.Endpoint == connection.RemoteEndPoint);

            // Remove from pending list
            _acceptedButNotConnected.Remove(acceptedConn);

            // Connection ID allocation
            ServerToClientConnectionId connId = new ServerToClientConnectionId
            (
                (UInt16)ArrayUtility.FindIndex(_connectionMap, x => x == null),
                (UInt16)UnityEngine.Random.Range(0, 65535)
            );

            CommonLogic cl = CommonLogic.Instance;

            // Setup server-client bidirectional stream channels
            NetworkDataStream auxChannel = new NetworkDataStream(connection, cl.AuxMessageChannelName);
            // The aux channel carries messages both ways, and the WU channel carries what
            // SendWorldUpdatesToClients sends.
            NetworkDataStream wuChannel = new NetworkDataStream(connection, cl.WuChannelName);

            ServerToClientConnection pc = new ServerToClientConnection
            (
                server: this,
                connectionId: connId,
                selrovelId: acceptedConn.Token.SelrovelId,
                connection: connection,
                wuQueue: new Queue<WorldUpdate>(),
                joinUtc: acceptedConn.UtcJoin,
                msgStream: auxChannel,
                wuStream: wuChannel
            );

            // Add client to valid client list
            _connectionMap[connId.Index] = pc;

            // Entities and world updates are held back until the client has a character.
            // AssignCharacterControl turns entity reception on, and AddRemotePlayer turns world
            // updates on after the game state is sent.
            connection.SetCanReceiveEntities(false);
            
            pc.ReceiveWorldUpdates = false;

            // Analytics
            Analytics.ReportClientJoinedPlay(_state.Settings, pc.SelrovelId, YlandSession.SessionGuid);

            // A client joined. Let's update the host info
            GameVisibility.Instance.FlagHostInfoDirty();

            // From here the client counts towards the player limit as a connection instead of as a
            // pending request.
            _connections.Add(pc);

            // A SelrovelID that already has a player in the game state gets that character back at
            // once.
            Player player = _state.Players.Values
                .FirstOrDefault(x => x.SelrovelID == pc.SelrovelId);

            if (player != null)
            {
                // Player has aready joined and has a character
                AddRemotePlayer(pc, player);
            }
            else
            {
                // Player has not spawned yet, we need to ask it to pick an actor
                CharacterSelectionMessage.Send(pc, _state);
            }

            // OnConnected runs after the client was either given its character or asked to pick
            // one.
            OnConnected(pc);
        }

        /// <summary>
        /// Binds the character, then sends the joining client what it needs to build the world. In
        /// order, it gets its own player id with the chunk count, then the compressed save in
        /// chunks, and from then on queued world updates.
        /// </summary>
        public void AddRemotePlayer(
            ServerToClientConnection connection, Player character)
        {
            AssignPlayerCharacter(connection, character);

            // Chunk game state data
            byte[] saveBytes = GetSaveBytesToReplicate();
            List<GameStateChunk> stateChunks = new List<GameStateChunk>();

            // For example, a compressed save of 153600 bytes gives chunks of 65536, 65536 and
            // 22528 bytes with Sequence 0, 1 and 2, and GameStateChunkCount is 3.
            GameStateChunk.SliceGameStateToChunks(saveBytes, stateChunks);

            // Send header packaging the specific game state metadata
            SendingGameDataMessage gameDataMsg = new SendingGameDataMessage
            {
                LocalPlayerId = character.Uid,
                SessionGuid = YlandSession.SessionGuid,
                GameStateChunkCount = stateChunks.Count
            };

            ServerToClientMessage.Send(connection, gameDataMsg);

            // Then send the game state data through the replication stream, one chunk at a time
            BinarySerializer gameDataSer = Utility.Serializer;
            foreach (GameStateChunk chunk in stateChunks)
            {
                // The shared serializer is reset for each chunk, so every stream write holds
                // exactly one chunk message.
                gameDataSer.Reset();
                chunk.Write(gameDataSer);

                connection.Connection.StreamBytes(
                    CommonLogic.Instance.GameReplicationChannelName, gameDataSer.Bytes);
            }

            // Send remainder of initial world-state happens as queued regular WUs
            connection.ReceiveWorldUpdates = true;
            // Fired after world updates are switched on, so this connection's queue is open when
            // it fires.
            WuPlayerCharacterChange.Fire(connection, character);
        }

        /// <summary>
        /// Assigning the character the connection already has does nothing and raises no events.
        /// </summary>
        public void AssignPlayerCharacter(
            ServerToClientConnection connection, Player character)
        {
            if (character == connection.Player)
            {
                return;
            }

            // Remove control of old character if existing
            if (connection.Player != null)
            {
                // The previous character is released first, and OnPlayerControlLost still sees it
                // as the connection's player.
                OnPlayerControlLost(connection, connection.Player);
                connection.Player.ControllingConnection = null;
            }
            
            connection.Player = character;
            character.ControllingConnection = connection;

            // Each connection gets one area of interest, registered once with the world's load
            // strategy. Later character changes only retarget it, and Disconnected unregisters it.
            if (connection.AreaOfInterest == null)
            {
                connection.AreaOfInterest =
                    new PlayerAreaOfInterest(character,
                        _state.World.TerrainInfo, _state.Settings);

                YlandsWorldEngineExt.GetYlandsLoadStrategy(State.World.Engine)
                    .AddAreaOfInterest(connection.AreaOfInterest);
            }
            else
            {
                ((PlayerAreaOfInterest)connection.AreaOfInterest).Target = character;
            }

            OnPlayerControlGained(connection, character);
        }

        /// <summary>
        /// Each remote connection's pending updates are drained into one message and sent as one
        /// packet on its WU stream. Connections with nothing queued send nothing, and the local
        /// connection's queue is not touched here.
        /// </summary>
        public void SendWorldUpdatesToClients()
        {
            WorldData worldData = (WorldData)_state.World;

            if (worldData != null)
            {
                // Generate aggregate dispatch events for EPs that support it (Animation speedup)
                worldData.DispatchEntityPropertyUpdates();
            }

            ServerToClientConnection con = null;

            for (Int32 idx = 0; idx < Server.Instance.Connections.Count; ++idx)
            {
                con = Server.Instance.Connections[idx];

                if (!con.IsLocal)
                {
                    Queue<WorldUpdate> wuPending = con.WorldUpdates;

                    if (wuPending.Count > 0)
                    {
                        BinarySerializer ser = Utility.BeginWriteMessage();

                        for (; wuPending.Count > 0;)
                        {
                            WorldUpdate wu = wuPending.Dequeue();

                            wu.Write(ser);
                            // Release is called on each update right after it is written, and the
                            // update has already left the queue.
                            wu.Release();
                        }

                        con.WuStream.SendPacket(Utility.EndWriteMessage(ser));
                    }
                }
            }
        }

        /// <summary>
        /// Runs the requests queued by AddClientRequest in order. A request that throws is logged
        /// and the rest still run. Count is read on every pass, so requests added during processing
        /// also run in this call, and the list is cleared at the end.
        /// </summary>
        public void ProcessIncomingMessages()
        {
            // Process requests from clients
            for (Int32 idx = 0; idx < _clientRequests.Count; idx++)
            {
                try
                {
                    Tuple<ServerToClientConnection, ClientToServerMessage> req =
                        _clientRequests[idx];
                    req._2.ProcessOnServer(req._1);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }

            _clientRequests.Clear();
        }

        /// <summary>
        /// Server only. Per tick, updates only one of the connections out of our list 
        /// </summary>
        public void RefreshUnitReplicationScopes()
        {
            if (_connections.Count == 0)
            {
                return;
            }

            // Round robin: with connections [local, A, B] the index moves 0, 1, 2, 0 and so on. A
            // call that lands on the local entry steps once more, so each call refreshes one
            // remote client. When the second step also lands on a local entry, as with a lone
            // local connection, nothing is done.
            _lastUnitScopeRefreshIndex = (_lastUnitScopeRefreshIndex + 1) % _connections.Count;

            if (_connections[_lastUnitScopeRefreshIndex].IsLocal)
            {
                _lastUnitScopeRefreshIndex = (_lastUnitScopeRefreshIndex + 1) % _connections.Count;
                if (_connections[_lastUnitScopeRefreshIndex].IsLocal)
                {
                    //No clients. nothing to do here.
                    return;
                }
            }

            if (_connections[_lastUnitScopeRefreshIndex].AreaOfInterest != null)
            {
                // Should never be local server
                BoltConnection conn = _connections[_lastUnitScopeRefreshIndex].Connection;
                LongSet blocks =
                    _connections[_lastUnitScopeRefreshIndex]
                        .AreaOfInterest.GetBlocks();

                // Each tracked entity is scoped in for this client only when the block holding its
                // unit's root entity is among the area's blocks; every other entity is scoped out.
                foreach (Tuple<BoltEntity, Unit> attachedEntity in _attachedEntities)
                {
                    VectorI3 blockPos =
                        TerrainEngine.TerrainInformation.GetBlockFromWorldPositionStatic(
                            attachedEntity._2.GetRootEntity().Position);
                    // The block coordinate is packed into a long for the lookup in the LongSet.
                    long paddedPos = TerrainEngine.BlockCoordinatePacker.Pack(blockPos);

                    // Re-evaluate the units we have in scope
                    bool inScope = blocks.Contains(paddedPos);
                    attachedEntity._1.SetScope(conn, inScope);
                }
            }
        }

        /// <summary>
        /// Returns the compressed serialized game state to replicate,
        /// with the scenario content replaced by empty data.
        /// </summary>
        public byte[] GetSaveBytesToReplicate()
        {
            // Builds the bytes a joining client reads with UnpackReplicatedSaveData. The host's
            // save data is changed for the write, serialized, and then put back.
            ObjectWriteContext ctx = new ObjectWriteContext(ObjectSerializationFlags.MpReplicate, null);
            YlandSaveData saveData = g.Saves.GetSaveData(_state.Settings);

            // The empty scenario carrying only the scenario settings is built once and reused for
            // every later join.
            if (_replicateScenarioData == null)
            {
                ScenarioSaveData scenario = saveData.LoadScenario();
                _replicateScenarioData = new ScenarioSaveData();
                _replicateScenarioData.SerializeScenarioSettings(scenario.LoadScenarioSettings());

                _replicateScenarioBytes = _replicateScenarioData.ToBytes();
            }

            // The live scenario and the bytes ReplaceScenario returns are kept so they can be put
            // back after serialization.
            ScenarioSaveData originalScenario = saveData.LoadScenario();
            ArraySegment<Byte> originalScenarioBytes = saveData.ReplaceScenario(
                _replicateScenarioData, new ArraySegment<Byte>(_replicateScenarioBytes));

            ArraySegment<Byte> mapData = saveData.MapPngBytes;
            ArraySegment<Byte> waterMapData = saveData.WaterDepthMapBytes;

            // The map image and the water depth map are cleared so they stay out of the replicated
            // bytes. Both are restored below with the stored position and size kept.
            saveData.MapPngBytes = default(ArraySegment<Byte>);
            saveData.SetWaterDepthMapData(default(ArraySegment<Byte>), saveData.mWaterDepthMapWorldPos, saveData.mWaterDepthMapWorldSize);

            // World segment compression is off for this write because the whole result is
            // compressed at once at level 9 at the end. The previous flag is then restored.
            bool origCompress = saveData.GetWorldSegment().bCompressOnWrite;
            saveData.GetWorldSegment().bCompressOnWrite = false;
            saveData.SerializeGameState(_state, ctx);

            Byte[] ret = saveData.ToBytes();
            saveData.GetWorldSegment().bCompressOnWrite = origCompress;

            saveData.MapPngBytes = mapData;
            saveData.SetWaterDepthMapData(waterMapData, 
                saveData.mWaterDepthMapWorldPos, saveData.mWaterDepthMapWorldSize);
            // Restore to avoid destabilizing write process for the original save data
            saveData.ReplaceScenario(originalScenario, originalScenarioBytes);

            return BinaryUtil.Compress(new ArraySegment<Byte>(ret), 9);
        }

        /// <summary>
        /// Reverses GetSaveBytesToReplicate: it decompresses the bytes and reads them into a new
        /// save data object.
        /// </summary>
        public static YlandSaveData UnpackReplicatedSaveData(Byte[] bytes)
        {
            YlandSaveData saveData = new YlandSaveData();
            byte[] rawbytes = BinaryUtil.Decompress(new ArraySegment<Byte>(bytes));
            saveData.FromBytes(rawbytes);

            return saveData;
        }
        /// <summary>
        /// Index of the connection last refreshed by RefreshUnitReplicationScopes. It is taken
        /// modulo the current count, so it stays in range when connections leave.
        /// </summary>
        private Int32 _lastUnitScopeRefreshIndex;
        /// <summary>
        /// Requests queued by AddClientRequest, emptied by each ProcessIncomingMessages call.
        /// </summary>
        private List<Tuple<ServerToClientConnection, ClientToServerMessage>> _clientRequests =
            new List<Tuple<ServerToClientConnection, ClientToServerMessage>>();

        /// <summary>
        /// A pending entry with the same endpoint is dropped as well.
        /// </summary>
        public override void Disconnected(BoltConnection boltConnection)
        {
            _acceptedButNotConnected.RemoveAll(x => x.Endpoint == boltConnection.RemoteEndPoint);

            // The time in play reported to analytics counts from the join time recorded when the
            // request was accepted.
            ServerToClientConnection conn = ServerToClientConnection.GetFrom(boltConnection);

            // Analytics
            Analytics.ReportClientLeftPlay(_state.Settings, conn.SelrovelId
                , (float)((DateTime.UtcNow - conn.UtcJoin).TotalSeconds)
                , YlandSession.SessionGuid);

            // OnDisconnected runs while the connection still holds its slot, its list entry and
            // its player, so handlers can still reach them.
            OnDisconnected(conn);

            _connectionMap[conn.Id.Index] = null;
            _connections.Remove(conn);

            if (conn.AreaOfInterest != null)
            {
                YlandsWorldEngineExt.GetYlandsLoadStrategy(State.World.Engine)
                    .RemoveAreaOfInterest(conn.AreaOfInterest);
            }

            // Control loss is signalled before the player's own disconnect handling runs.
            if (conn.Player != null)
            {
                OnPlayerControlLost(conn, conn.Player);
                conn.Player.OnDisconnect(conn.Player);
            }

            // A client left. Let's update the host info
            GameVisibility.Instance.FlagHostInfoDirty();
        }

        public override void OnEvent(BoltGenericGlobalEvent evt)
        {
            if (_state != null)
            {
                // Every generic global event is taken as a GlobalUnreliableEvent and run against
                // the world. Events that arrive before SetGameState are dropped.
                GlobalUnreliableEvent unreliableEvent = (GlobalUnreliableEvent)evt.Payload;
                unreliableEvent.Execute(_state.World);
            }
        }

        /// <summary>
        /// Only remote clients are disconnected, with the SessionShutdown cause. The local
        /// connection has no Bolt connection to close.
        /// </summary>
        public void DropAllConnections()
        {
            if (!BoltNetwork.isRunning)
            {
                Debug.LogError("Calling on Bolt Server Behavior with network down");
                return;
            }

            // Disconnect all clients, the local one will be shut down
            foreach (ServerToClientConnection conn in this.Connections)
            {
                if (!conn.IsLocal)
                {
                    conn.Connection.Disconnect(new ConnectionTerminatedToken(
                        ConnectionTerminationCause.SessionShutdown));
                }
            }
        }

        public override void BoltStartDone()
        {
            // A second start logs an error, but the newer behaviour still replaces Instance.
            if (!Instance.IsNull())
            {
                Debug.LogErrorFormat("Duplicate Bolt Server behavior prev={0} new={1}",
                    Instance.GetHashCode(), GetInstanceID());
            }
            Instance = this;
        }

        public override void BoltShutdownBegin(AddCallback registerDoneCallback)
        {
            // Instance is cleared even when it points to another behaviour, after the mismatch is
            // logged.
            if (!UnityObjectExtensions.ReferenceEquals(Instance, this))
            {
                Debug.LogErrorFormat("Mismatched Bolt Server behavior singleton={0} self={1}",
                    !Instance.IsNull() ? Instance.GetHashCode().ToString() : "<null>", GetInstanceID());
            }
            Instance = null;
        }
    }
}

#endregion

// EOF
