/*
 * Keeps one dedicated server entry: its name and ports are saved as JSON under the data folder's
 * Servers directory, and its log lines are kept in memory and appended to a per-name text file
 * under ServerLogs. It opens a Unity NetworkTransport host on LocalPort, launches the server
 * process with both ports as arguments, and talks to it with BinaryFormatter-encoded strings.
 * Every state change goes through SetServerState, which raises OnServerStateChanged. Player
 * connect and disconnect events from the static NetworkManager are tracked in Players from
 * construction until Delete.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using quarero;
using quarero.ServerMonitor;
using UnityEngine;
using UnityEngine.Networking;

namespace ylands.ServerMonitor
{
	using quarero.ServerMonitor;
	using quarero;

    public class Server
    {
        /// <summary>
        /// STARTING and STOPPING are set by StartServer and StopServer; RUNNING and STOPPED also
        /// come from the IsConnected setter.
        /// </summary>
        public enum ServerState
        {
            STOPPED,
            RUNNING,
            STARTING,
            STOPPING
        }

        public string Name { get; set; }
        public ushort LocalPort { get; set; }
        public ushort RemotePort { get; set; }
        public NetworkInterface NetworkAdapter { get; set; }
        public List<string> ServerLogs { get; private set; }

        public Dictionary<Scenario, List<SavedGame>> ScenarioSavesDictionary { get; set; }
        public string CurrentGameName { get; set; }
        public HashSet<Player> Players { get; set; }
        public int MaxPlayers { get; set; }
        public string ServerPassword { get; set; }
        public ServerState State { get; private set; }

        public int MessageBufferSize { get; set; }
        public byte[] MessageBuffer { get; set; }

        /// <summary>
        /// Each event starts as an empty delegate, so invoking it with no subscribers does not
        /// throw.
        /// </summary>
        public Action<Server, string> OnServerLogReceived = delegate { };
        public Action OnServerEditDone = delegate { };
        public Action<Server, ServerState> OnServerStateChanged = delegate { };

        public string GetStateString()
        {
            switch (State)
            {
                case ServerState.RUNNING:
                    return "RUNNING";
                case ServerState.STARTING:
                    return "STARTING...";
                case ServerState.STOPPED:
                    return "STOPPED";
                case ServerState.STOPPING:
                    return "STOPPING...";
            }
            // Reached only for a value outside the four named states.
            return string.Empty;
        }

        public void SetServerState(Server server, ServerState state)
        {
            State = state;
            // The event fires on every call, even when the state has not changed.
            OnServerStateChanged(this, state);
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            // Every assignment raises a state change: true gives RUNNING and false gives STOPPED,
            // even when the value is unchanged.
            set
            {
                _isConnected = value;
                if (_isConnected)
                    SetServerState(this, ServerState.RUNNING);
                else
                    SetServerState(this, ServerState.STOPPED);
            }
        }

        public int HostId { get; private set; }
        public int ConnectionId { get; set; }
        public int ChannelId { get; set; }

        public void ClearConnection()
        {
            // Removes the host opened by InitNetwork; HostId keeps its old value.
            NetworkTransport.RemoveHost(HostId);
        }

        public void Disconnect()
        {
            if (IsConnected)
            {
                byte error;
                NetworkTransport.Disconnect(HostId, ConnectionId, out error);
                // Going through the setter also sets STOPPED and raises the state event.
                IsConnected = false;
                Debug.Log("Disconnected with code " + (NetworkError)error);
            }
        }

        public void SendMessage(ServerMonitorMessage message)
        {
            SendMessage(message.ToString());
        }

        private void SendMessage(string message)
        {
            using (var ms = new MemoryStream())
            {
                // The string is serialized as a .NET object, so the bytes carry the formatter's
                // framing and the receiver must read them back with a BinaryFormatter.
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, message);
                Byte[] byteMsg = ms.ToArray();
                int sendSize = byteMsg.Length;
                SendMessage(byteMsg, sendSize);
            }
        }

        private void SendMessage(Byte[] message, int length)
        {
            byte error;
            NetworkTransport.Send(HostId, ConnectionId, ChannelId, message, length, out error);
            // A failed send is only logged with its error code; no exception is thrown.
            Debug.Log("Sending a message to " + LocalPort + " resulted in server code: " + (NetworkError)error);
        }

        public void InitNetwork()
        {
            NetworkTransport.Init();
            _config = new ConnectionConfig();
            // One reliable sequenced channel: messages are resent if lost and delivered in order.
            _config.AddChannel(QosType.ReliableSequenced);
            // The topology allows a single connection on this host.
            _topology = new HostTopology(_config, 1);
            HostId = NetworkTransport.AddHost(_topology, LocalPort);
        }

        public void OnPlayerConnected(Server server, Player player)
        {
            // NetworkManager's events are shared by every Server, so each instance ignores players
            // of other servers.
            if (!ReferenceEquals(server, this))
                return;
            // Adding a player already in the set leaves it unchanged.
            Players.Add(player);
        }

        public void OnPlayerDisconnected(Server server, Player player)
        {
            if (!ReferenceEquals(server, this))
                return;
            Players.Remove(player);
        }

        public void AddServerLog(string msg)
        {
            CreateDirectoriesIfNotExist();
            ServerLogs.Add(msg);
            // Lines are appended, so the file keeps growing across runs for the same name.
            File.AppendAllText(MainPage.DataFolderPath + "ServerLogs/" + Name + ".txt", msg + Environment.NewLine);
            OnServerLogReceived(this, msg);
        }

        public Server(string name, ushort localPort, ushort remotePort, string networkAdapter = "")
        {
            Name = name;
            LocalPort = localPort;
            RemotePort = remotePort;

            // The default empty string means no adapter; First throws InvalidOperationException
            // when no interface has the given name.
            if (networkAdapter != string.Empty)
                NetworkAdapter = NetworkInterface.GetAllNetworkInterfaces().First(x => x.Name == networkAdapter);

            ServerLogs = new List<string>();
            Players = new HashSet<Player>();
            ScenarioSavesDictionary = new Dictionary<Scenario, List<SavedGame>>();

            InitNetwork();

            // These subscriptions stay until Delete removes them.
            NetworkManager.OnPlayerConnected += OnPlayerConnected;
            NetworkManager.OnPlayerDisconnected += OnPlayerDisconnected;

            MessageBuffer = new byte[256];
            MessageBufferSize = 256;

            // The JSON file is written at construction, replacing any existing file of the same
            // name.
            Serialize();

            SetServerState(this, ServerState.STOPPED);
        }

        public void Serialize()
        {
            CreateDirectoriesIfNotExist();
            StringBuilder sb = new StringBuilder();
            JsonWriter jw = new JsonWriter(sb);
            jw.WriteObjectStart();
            jw.WritePropertyName("Name");
            jw.Write(Name);
            jw.WritePropertyName("LocalPort");
            // The ushort ports are stored as JSON numbers by casting to int.
            jw.Write((int)LocalPort);
            jw.WritePropertyName("RemotePort");
            jw.Write((int)RemotePort);
            jw.WriteObjectEnd();

            File.WriteAllText(MainPage.DataFolderPath + "Servers/" + Name + ".json", sb.ToString());

            Debug.Log(sb.ToString());
        }

        public void Delete()
        {
            // Unsubscribing first means a deleted server stops receiving player events.
            NetworkManager.OnPlayerConnected -= OnPlayerConnected;
            NetworkManager.OnPlayerDisconnected -= OnPlayerDisconnected;
            string path = Name;
            // Each character not allowed in file names becomes '_', e.g. "a/b" gives "a_b".
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                path = path.Replace(c, '_');
            }
            File.Delete(MainPage.DataFolderPath + "Servers/" + path + ".json");
        }

        private void CreateDirectoriesIfNotExist()
        {
            if (!Directory.Exists(MainPage.DataFolderPath + "Servers/"))
                Directory.CreateDirectory(MainPage.DataFolderPath + "Servers/");

            if (!Directory.Exists(MainPage.DataFolderPath + "ServerLogs/"))
                Directory.CreateDirectory(MainPage.DataFolderPath + "ServerLogs/");
        }

        public void StartServer()
        {
            // Finishing an edit now stops the server; StopServer removes this handler again.
            OnServerEditDone += StopServer;
            // In the editor no process is launched, but the state still becomes STARTING.
            if (!Application.isEditor)
            {
                Debug.Log("Starting Ylands process");
                var process = new System.Diagnostics.Process();
                process.StartInfo.FileName = MainPage.DEDICATED_SERVER_PATH;
                process.StartInfo.Arguments = MainPage.ARGUMENTS + " -localport:" + LocalPort + " -remoteport:" + RemotePort;
                process.Start();
                _processId = process.Id;
                // Dispose releases only the handle; the process keeps running, and StopServer
                // finds it again through _processId.
                process.Dispose();
            }
            SetServerState(this, ServerState.STARTING);
        }

        public void StopServer()
        {
            OnServerEditDone -= StopServer;
            // While STARTING there is no connection to send a quit over, so the process is killed
            // directly; any exception, such as when the process has already exited, is swallowed
            // and the state still becomes STOPPED.
            if (State == ServerState.STARTING)
            {
                try
                {
                    var process = System.Diagnostics.Process.GetProcessById(_processId);
                    if (!process.HasExited)
                        process.Kill();
                }
                catch { }
                SetServerState(this, ServerState.STOPPED);
            }
            else
            {
                // Otherwise the server is asked to quit by message, and the state stays STOPPING
                // until something else sets STOPPED.
                ServerMonitorMessage msg = new ServerMonitorMessage();
                msg.AddCommand("quit");
                SendMessage(msg);
                SetServerState(this, ServerState.STOPPING);
            }
        }

        public void ServerDisconnected()
        {
            ScenarioSavesDictionary.Clear();
            ServerLogs.Clear();
            Players.Clear();
            CurrentGameName = ServerPassword = string.Empty;
            MaxPlayers = 0;
            // Disconnect sets STOPPED once (a restart then starts the server again, STARTING)
            if (IsConnected)
                Disconnect();
            else
                SetServerState(this, ServerState.STOPPED);
        }

        public override int GetHashCode()
        {
            // Hashing by Name matches Equals, so two instances with the same name count as one key
            // in sets and dictionaries.
            return Name == null ? 0 : Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is Server)
            {
                Server server = obj as Server;
                return server.Name == Name;
            }
            return false;
        }

        // Network
        private int _processId;
        /// <summary>
        /// Kept from InitNetwork along with _topology for the life of the host.
        /// </summary>
        private ConnectionConfig _config;
        private HostTopology _topology;
        private bool _isConnected;
    }
}
