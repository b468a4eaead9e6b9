/*
 * Debug overlay that shows, for each participant, which terrain blocks are loading, building or
 * built, along with connection traffic. Create makes one persistent instance whose entry 0 is the
 * local player; on a client, entry 1 is the host, and a server adds one entry per connected
 * client. Engine block callbacks record the latest state of each block during a frame. LateUpdate
 * turns those states into events, applies them to the local entry and sends them to the host or to
 * the clients, whose handlers apply them to the matching entry. OnGUI draws one column per entry,
 * and F11 toggles it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TerrainEngine;
using UdpKit;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace ylands.mp
{
    internal class MultiplayerWorldLoadDebug : MonoBehaviour
    {
        /// <summary>
        /// Enum values double as indexes into PlayerGameStateInfo._perType and as the byte sent
        /// over the network, so their order matters.
        /// </summary>
        private enum BlockLoadState
        {
            Evicted,
            Loading,
            Loaded,
            Building,
            Built,
        }

        public bool DrawGui = true;

        public static MultiplayerWorldLoadDebug Instance { get; private set; }

        /// <summary>
        /// The latest state seen this frame for each packed block coordinate. A block that changes
        /// twice in one frame sends only its final state.
        /// </summary>
        private LongMap<BlockLoadState> _thisFrameChanges = new LongMap<BlockLoadState>();
        private List<PlayerGameStateInfo> _data = new List<PlayerGameStateInfo>();

        private WorldEngine _engine;
        private Server _server;
        private Client _client;
        private GUIStyle _style;
        private PhotonFallbackPlatform _platform;

        public static void Create()
        {
            // Destroying the old instance first keeps Instance pointing at a single overlay.
            if (Instance)
            {
                DestroyImmediate(Instance.gameObject);
            }

            var obj = new GameObject("MultiplayerWorldLoadDebug");
            var result = obj.AddComponent<MultiplayerWorldLoadDebug>();
            DontDestroyOnLoad(result.gameObject);
            Instance = result;

            result._server = FindObjectOfType<Server>();
            result._client = FindObjectOfType<Client>();

            // Entry 0 is always the local player, and GetLocalData relies on this. On a client its
            // peer is the server connection, so its traffic shown is that link's traffic.
            result._data.Add(new PlayerGameStateInfo(null, BoltNetwork.isClient ? BoltNetwork.server : null, "[L]")
            {
                GetLoadPosition = () =>
                {
                    if (g.LocalState != null && g.LocalState.Locus != null && g.LocalState.Locus.Target != null)
                    {
                        return g.LocalState.Locus.Target.Position;
                    }

                    return null;
                }
            });

            if (result._server)
            {
                result._server.OnConnected += result.OnClientConnected;
                result._server.OnDisconnected += result.OnClientDisconnected;
            }
            else
            {
                // On a client, the host entry sits at index 1, and that is where
                // HostLoadEventMessage applies incoming events.
                result._data.Add(new PlayerGameStateInfo(null, null, "[H]"));
            }

            result._platform = CommonLogic.Platform;
        }

        /// <summary>
        /// Looks up the connection's endpoint in the platform's last one-second statistics by
        /// linear search. It reports zero both ways when the endpoint is not listed.
        /// </summary>
        private void GetConnectionStats(BoltConnection connection, out int sent, out int received)
        {
            var stats = _platform.GetNetworkStats();
            var endpoint = connection.RemoteEndPoint;
            for (int index = 0; index < stats.Count; ++index)
            {
                if (endpoint == stats[index].Endpoint)
                {
                    sent = stats[index].BytesSent;
                    received = stats[index].BytesReceived;
                    return;
                }
            }

            sent = received = 0;
        }

        /// <summary>
        /// Adds up traffic over all remote client connections. The local connection is skipped
        /// because it has no network endpoint statistics.
        /// </summary>
        private void GetServerTotalSentReceived(out int sent, out int received)
        {
            sent = received = 0;
            foreach (var connection in _server.Connections)
            {
                if (!connection.IsLocal)
                {
                    int csent, creceived;
                    GetConnectionStats(connection.Connection, out csent, out creceived);
                    sent += csent;
                    received += creceived;
                }
            }
        }

        public class VectorI3ByY : Comparer<VectorI3>
        {
            public override int Compare(VectorI3 x, VectorI3 y)
            {
                // Int32.CompareTo gives -1, 0 or 1, so y decides first, then x, then z. For
                // example, lower y with higher x gives -1000 + 100 = -900, which is still
                // negative.
                return x.y.CompareTo(y.y) * 1000 + x.x.CompareTo(y.x) * 100 + x.z.CompareTo(y.z);
            }

            public static readonly VectorI3ByY Instance = new VectorI3ByY();
        }

        private class PlayerGameStateInfo
        {
            public LongMap<BlockLoadState> _blocks = new LongMap<BlockLoadState>();

            /// <summary>
            /// One list per BlockLoadState, indexed by the enum value and rebuilt on every update.
            /// </summary>
            public List<VectorI3>[] _perType = new List<VectorI3>[5];
            public readonly ServerToClientConnection Connection;
            public readonly string Label;

            public readonly BoltConnection Peer;
            public Func<Vector3?> GetLoadPosition;
            public Vector2 _scrollPosition;

            public PlayerGameStateInfo(ServerToClientConnection connection, BoltConnection peer, string label)
            {
                Label = label;
                Connection = connection;
                Peer = peer;
                for (int bi = 0; bi < _perType.Length; ++bi)
                {
                    _perType[bi] = new List<VectorI3>();
                }
            }

            /// <summary>
            /// Evicted events remove the block, and any other event overwrites its state. The
            /// per-state lists are then rebuilt from the whole map and sorted, so the lists never
            /// contain an Evicted block.
            /// </summary>
            public void UpdateBlockStates(List<BlockLoadEvent> events)
            {
                foreach (var ev in events)
                {
                    if (ev.Type == BlockLoadState.Evicted)
                    {
                        _blocks.Remove(ev.PackedBlockCoordinate);
                    }
                    else
                    {
                        _blocks[ev.PackedBlockCoordinate] = ev.Type;
                    }
                }

                foreach (var pt in _perType)
                {
                    pt.Clear();
                }

                foreach (var block in _blocks)
                {
                    var coords = BlockCoordinatePacker.Unpack(block.Key);
                    _perType[(int) block.Value].Add(coords);
                }

                foreach (var pt in _perType)
                {
                    pt.Sort(VectorI3ByY.Instance);
                }
            }

            public void GetSendReceiveBytes(out int sent, out int received)
            {
                received = Peer.BitsPerSecondIn / 8;
                sent = Peer.BitsPerSecondOut / 8;
            }

            public bool UsesPhoton
            {
                // A remote endpoint with port 0 is treated as a Photon connection and is marked
                // "[P]" in the label.
                get { return Peer != null && Peer.RemoteEndPoint.Port == 0; }
            }
        }

        private void DrawGameStateInfo(PlayerGameStateInfo info, Rect layoutArea, GUIStyle labelStyle)
        {
            Vector3? loadPosition = null;
            if (info.GetLoadPosition != null)
            {
                loadPosition = info.GetLoadPosition();
            }

            // int.MinValue matches no listed block, so nothing is highlighted when there is no
            // load position.
            VectorI3 block = new VectorI3(int.MinValue);
            Vector3 rel = new Vector3();
            if (loadPosition.HasValue)
            {
                block = TerrainInformation.GetBlockFromWorldPositionStatic(loadPosition.Value);
                // Fraction of the way through the 96-unit block on each axis. For example, world x
                // = 200 in block x 2 gives (200 - 192) / 96 ≈ 0.08, which the label shows as
                // "2.0".
                rel = (loadPosition.Value - block * 96f) / 96f;
            }

            GUILayout.BeginArea(layoutArea);

            GUILayout.BeginHorizontal("Box", GUILayout.ExpandWidth(true));
            var label = info.Label;
            if (loadPosition.HasValue)
            {
                label += " {0}.{1} {2}.{3} {4}.{5}".Format(block.x,
                    (int) (rel.x*10),
                    block.y,
                    (int) (rel.y * 10),
                    block.z,
                    (int) (rel.z*10));
            }

            // An entry with a peer shows that connection's traffic. The server's own local entry
            // has no peer, so it shows the total over all clients.
            if (info.Peer != null || BoltNetwork.isServer)
            {
                int sent, received;
                if (info.Peer != null)
                {
                    GetConnectionStats(info.Peer, out sent, out received);
                }
                else
                {
                    GetServerTotalSentReceived(out sent, out received);
                }
                label += string.Format(" {0:0.0}/{1:0.0}KB", sent / 1000.0, received / 1000.0);
            }

            if (info.UsesPhoton)
            {
                label += " [P]";
            }
            GUILayout.Label(label, labelStyle);
            GUILayout.EndHorizontal();

            GUILayout.BeginVertical("Box", GUILayout.ExpandWidth(true));
            info._scrollPosition = GUILayout.BeginScrollView(info._scrollPosition);
            // Lists are walked from Built down to Evicted. Loaded blocks are left out, and the
            // block holding the load position is drawn in green.
            for (int ti = info._perType.Length - 1; ti >= 0; --ti)
            {
                if (info._perType[ti].Count > 0 && ti != (int)BlockLoadState.Loaded)
                {
                    GUILayout.BeginHorizontal("Box", GUILayout.ExpandWidth(true));
                    GUILayout.Label(EnumInfo<BlockLoadState>.Names[ti], labelStyle);
                    GUILayout.EndHorizontal();

                    foreach (var coords in info._perType[ti])
                    {
                        var oldColor = GUI.contentColor;
                        if (coords == block)
                        {
                            GUI.contentColor = Color.green;
                        }
                        GUILayout.Label(coords.ToString(), labelStyle);
                        GUI.contentColor = oldColor;
                    }
                }
            }
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
            GUILayout.EndArea();
        }

        public void OnGUI()
        {
            if (!DrawGui)
            {
                return;
            }

            if (_style == null)
            {
                _style = new GUIStyle(GUI.skin.label);
                _style.margin = new RectOffset();
                _style.padding = new RectOffset();
            }

            var position = new Vector2(20, 20);
            // Columns are 170 pixels wide, placed 190 pixels apart, and span the screen height
            // minus a 20-pixel margin top and bottom.
            var size = new Vector2(170, Screen.height - 40);
            foreach (var data in _data)
            {
                DrawGameStateInfo(data, new Rect(position, size), _style);
                position.x += 190;
            }
        }

        /// <summary>
        /// Takes a snapshot of every block the host engine knows about, so the new client starts
        /// from the full picture rather than only later changes. SetEngine must have been called
        /// before any client connects.
        /// </summary>
        private void OnClientConnected(ServerToClientConnection connection)
        {
            var msg = new HostLoadEventMessage();

            var events = msg.Events;
            var enumerator = _engine.GetBlockEnumerator();
            while (enumerator.MoveNext())
            {
                var info = enumerator.StateInfo;

                BlockLoadState state = BlockLoadState.Evicted;
                var curState = info.CurrentState;
                var target = info.TargetState;

                // An unloaded block that is meant to load counts as Loading, and a loaded block
                // headed for Built counts as Building. An unloaded block that is meant to stay
                // unloaded keeps Evicted and is not sent.
                if (curState == WorldEngine.BlockState.Unloaded && target != WorldEngine.BlockState.Unloaded)
                {
                    state = BlockLoadState.Loading;
                }
                else if (curState == WorldEngine.BlockState.Loaded && target == WorldEngine.BlockState.Built)
                {
                    state = BlockLoadState.Building;
                }
                else if (curState == WorldEngine.BlockState.Loaded)
                {
                    state = BlockLoadState.Loaded;
                }
                else if (curState == WorldEngine.BlockState.Built)
                {
                    state = BlockLoadState.Built;
                }

                if (state != BlockLoadState.Evicted)
                {
                    events.Add(new BlockLoadEvent() {PackedBlockCoordinate = enumerator.PackedCoordinate, Type = state});
                }
            }

            // The label uses the connection index, and the load position follows the client's
            // area-of-interest target.
            _data.Add(new PlayerGameStateInfo(connection, connection.Connection, "[C" + (int)connection.Id.Index + "]")
            {
                GetLoadPosition = () =>
                {
                    var aoi = connection.AreaOfInterest as PlayerAreaOfInterest;
                    if (aoi != null && aoi.Target != null)
                    {
                        return aoi.Target.Position;
                    }

                    return null;
                }
            });

            ServerToClientMessage.Send(connection, msg);
        }

        private void OnClientDisconnected(ServerToClientConnection connection)
        {
            _data.RemoveAll(x => x.Connection == connection);
        }

        private void LateUpdate()
        {
            // Matches a reference that was set but whose Unity object has since been destroyed;
            // the overlay then removes itself. Unset fields do not trigger this.
            if (!_server.IsNull() && !_server ||
                !_client.IsNull() && !_client)
            {
                Destroy(gameObject);
            }

            SendEvents();
            if (Input.GetKeyDown(KeyCode.F11))
            {
                DrawGui = !DrawGui;
            }
        }

        private void SendEvents()
        {
            // The master sends its changes to every client, and any other peer sends only to the
            // host.
            if (g.IsMaster)
            {
                SendEventsToClients();
            }
            else
            {
                SendEventsToHost();
            }
        }

        private struct BlockLoadEvent
        {
            public BlockLoadState Type;
            public long PackedBlockCoordinate;
        }

        private class ClientLoadEventMessage : ClientToServerMessage
        { 
            public List<BlockLoadEvent> Events = new List<BlockLoadEvent>();

            public override void ProcessOnServer(ServerToClientConnection sender)
            {
                // Applies the events to the entry of the client that sent them.
                Instance._data.Find(x => x.Connection == sender).UpdateBlockStates(Events);
            }

            protected override void DoDeserialize(persistence.BinaryDeserializer d)
            {
                ReadEventBatch(Events, d);
            }

            protected override void DoSerialize(persistence.BinarySerializer s)
            {
                WriteEventBatch(Events, s);
            }
        }

        private class HostLoadEventMessage : ServerToClientMessage
        {
            public List<BlockLoadEvent> Events = new List<BlockLoadEvent>();

            public override void ProcessOnClient(ClientGameState context)
            {
                Instance._data[1].UpdateBlockStates(Events);
            }

            protected override void DoDeserialize(persistence.BinaryDeserializer d)
            {
                ReadEventBatch(Events, d);
            }

            protected override void DoSerialize(persistence.BinarySerializer s)
            {
                WriteEventBatch(Events, s);
            }
        }

        /// <summary>
        /// Reads an int count, then a byte state and a long coordinate per event. Both values are
        /// read before the state is checked, so skipping an out-of-range state keeps the reader
        /// aligned with the next event.
        /// </summary>
        private static void ReadEventBatch(List<BlockLoadEvent> events, persistence.BinaryDeserializer reader)
        {
            int count = reader.ReadInt();
            for (int i = 0; i < count; ++i)
            {
                var rawState = reader.ReadByte();
                var packed = reader.ReadLong();

                if (rawState < (int) BlockLoadState.Evicted || rawState > (int) BlockLoadState.Built)
                {
                    continue;
                }

                var state = (BlockLoadState) rawState;
                events.Add(new BlockLoadEvent() {Type = state, PackedBlockCoordinate = packed});
            }
        }

        private static void WriteEventBatch(List<BlockLoadEvent> events, persistence.BinarySerializer writer)
        {
            writer.Write(events.Count);
            for (int i = 0; i < events.Count; ++i)
            {
                writer.Write((byte)events[i].Type);
                writer.Write(events[i].PackedBlockCoordinate);
            }
        }

        /// <summary>
        /// The frame's changes are applied to the local entry as well as added to the outgoing
        /// list. The map is then cleared so the next frame starts empty.
        /// </summary>
        private void CollectEvents(List<BlockLoadEvent> data)
        {
            foreach (var change in _thisFrameChanges)
            {
                data.Add(new BlockLoadEvent() {Type = change.Value, PackedBlockCoordinate = change.Key});
            }

            GetLocalData().UpdateBlockStates(data);

            _thisFrameChanges.Clear();
        }

        private PlayerGameStateInfo GetLocalData()
        {
            return _data[0];
        }

        private void SendEventsToHost()
        {
            var msg = new ClientLoadEventMessage();
            CollectEvents(msg.Events);

            if (msg.Events.Count > 0)
            {
                ClientToServerMessage.Send(msg);
            }
        }

        private void SendEventsToClients()
        {
            var msg = new HostLoadEventMessage();
            CollectEvents(msg.Events);

            if (msg.Events.Count > 0)
            {
                // The same message object is sent to every entry that has a client connection; the
                // local and host entries have none.
                foreach (var data in _data)
                {
                    if (data.Connection != null)
                    {
                        ServerToClientMessage.Send(data.Connection, msg);
                    }
                }
            }
        }

        private void OnBlockLoadBegin(TerrainDatas data)
        {
            _thisFrameChanges[BlockCoordinatePacker.Pack(data.Coordinates)] = BlockLoadState.Loading;
        }

        private void OnBlockLoaded(TerrainBlock block)
        {
            _thisFrameChanges[BlockCoordinatePacker.Pack(block.Coordinates)] = BlockLoadState.Loaded;
        }

        private void OnBlockUnloaded(TerrainBlock block)
        {
            _thisFrameChanges[BlockCoordinatePacker.Pack(block.Coordinates)] = BlockLoadState.Evicted;
        }

        private void OnBlockBuildBegin(TerrainBlock block)
        {
            _thisFrameChanges[BlockCoordinatePacker.Pack(block.Coordinates)] = BlockLoadState.Building;
        }

        private void OnBlockBuildCanceled(TerrainBlock block)
        {
            // A cancelled build returns the block to Loaded, and a cancelled load returns it to
            // Evicted.
            _thisFrameChanges[BlockCoordinatePacker.Pack(block.Coordinates)] = BlockLoadState.Loaded;
        }

        private void OnBlockLoadCanceled(TerrainDatas block)
        {
            _thisFrameChanges[BlockCoordinatePacker.Pack(block.Coordinates)] = BlockLoadState.Evicted;
        }

        private void OnBlockBuilt(TerrainBlock block)
        {
            _thisFrameChanges[BlockCoordinatePacker.Pack(block.Coordinates)] = BlockLoadState.Built;
        }

        private void OnBlockTornDown(TerrainBlock block)
        {
            _thisFrameChanges[BlockCoordinatePacker.Pack(block.Coordinates)] = BlockLoadState.Loaded;
        }

        public void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }

            // Unsubscribing mirrors the subscriptions made in Create and SetEngine.
            if (!_server.IsNull())
            {
                _server.OnConnected -= OnClientConnected;
                _server.OnDisconnected -= OnClientDisconnected;
            }

            if (_engine != null)
            {
                _engine.UserLogic.OnBlockLoadBegun -= OnBlockLoadBegin;
                _engine.UserLogic.OnBlockLoaded -= OnBlockLoaded;
                _engine.UserLogic.OnBlockBuildBegun -= OnBlockBuildBegin;
                _engine.UserLogic.OnBlockBuilt -= OnBlockBuilt;
                _engine.UserLogic.OnBlockTornDown -= OnBlockTornDown;
                _engine.UserLogic.OnBlockUnloaded -= OnBlockUnloaded;
                _engine.UserLogic.OnBlockLoadCanceled -= OnBlockLoadCanceled;
                _engine.UserLogic.OnBlockBuildCanceled -= OnBlockBuildCanceled;
            }
        }

        /// <summary>
        /// Until this is called no block events are recorded, and a client connecting on the server
        /// would have no engine to snapshot.
        /// </summary>
        public void SetEngine(WorldEngine engine)
        {
            _engine = engine;
            engine.UserLogic.OnBlockLoadBegun += OnBlockLoadBegin;
            engine.UserLogic.OnBlockLoaded += OnBlockLoaded;
            engine.UserLogic.OnBlockBuildBegun += OnBlockBuildBegin;
            engine.UserLogic.OnBlockBuilt += OnBlockBuilt;
            engine.UserLogic.OnBlockTornDown += OnBlockTornDown;
            engine.UserLogic.OnBlockUnloaded += OnBlockUnloaded;
            engine.UserLogic.OnBlockLoadCanceled += OnBlockLoadCanceled;
            engine.UserLogic.OnBlockBuildCanceled += OnBlockBuildCanceled;
        }
    }
}
