using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using ylands.gui;
using ylands.persistence;

namespace ylands.mp
{
    /// <summary>
    /// Singleton component whose static state is shared by the coroutine, the static send methods
    /// and the player and scenario event handlers.
    /// </summary>
    public class ServerMonitorBridge : CSingleton<ServerMonitorBridge>
    {        
        //TRANSPORT SETUP
        private static ushort _serverMonitorPort = 0;
        public static ushort SERVER_MONITOR_PORT
        {
            get
            {
                // Resolution order: NetServerMonitorPort from the game config, then NetCommonPort,
                // then the fixed fallback; a config value of 0 counts as absent. Setting the
                // property to 0 makes the next read resolve it again.
                if (_serverMonitorPort == 0)
                {
                    int port = GameConfig.GetInt("NetServerMonitorPort");
                    if (port == 0)
                    {
                        port = GameConfig.GetInt("NetCommonPort");
                    }
                    // Only the low 16 bits survive the cast, so a config value above 65535 wraps
                    // rather than failing.
                    _serverMonitorPort = (ushort)(port != 0 ? port : 26702);
                }
                return _serverMonitorPort;
            }
            set { _serverMonitorPort = value; }
        }
        public static string ServerName;
        
        /// <summary>
        /// HostId, ChannelId and ConnectionId are assigned in StartDedicatedServer; every
        /// SendMessage call uses them, so sending before that uses their default of 0.
        /// </summary>
        public static int HostId{get;set;}
        public static int ChannelId{get;set;}
        public static int ConnectionId{get;set;}

        private const int INIT_BUFFER_SIZE = 256;
        
        /// <summary>
        /// Size of the next receive buffer; CommunicateCoro doubles it when a message does not fit
        /// and resets it to INIT_BUFFER_SIZE after any successful receive.
        /// </summary>
        private static int _neededBufferSize = INIT_BUFFER_SIZE;
        private static byte[] _recBuffer = new byte[_neededBufferSize];

        static Dictionary<string, int> m_CommandLineArgs;

        static Action<ServerToClientConnection, Player> _s_onPlayerDisconnected;
        static Action<ServerToClientConnection, Player> _s_onPlayerConnected;
        static Action _s_onServerScenarioLoaded;

        //INIT
        void Awake()
        {
            // Registers this component as the instance that ConnectEvents checks before
            // subscribing to server events.
            SingletonInit(this, true, true);
        }

        void OnDestroy()
        {
            SingletonDestroy();
        }

        //EVENTS
        public void StartDedicatedServer()
        {
            UnityEngine.Debug.Log("Dedicated server mode.");
            NetworkTransport.Init(); //Start the network service
            
            byte error;
            int localPort;
            // A missing argument leaves the value at 0, so the built-in pair of ports is used only
            // when neither localport nor remoteport is supplied.
            Commandline.TryGetInt("localport", out localPort);
            int remotePort;
            Commandline.TryGetInt("remoteport", out remotePort);

            if (localPort == 0 && remotePort == 0)
            {
                localPort = 1337;
                remotePort = 56782;
            }

            // The local port is where the monitor listens; this bridge connects out to it as a
            // client rather than listening itself.
            SERVER_MONITOR_PORT = (ushort)localPort;
            Debug.LogError("Remote Port: " + remotePort);
            Debug.LogError("Local Port (monitor port): " + localPort);

            ConnectionConfig config = new ConnectionConfig();
            
            // A single reliable fragmented channel carries every message in both directions, so
            // messages larger than one packet can still arrive whole.
            ChannelId = config.AddChannel(QosType.ReliableFragmented); // byte 0                      
            HostTopology topology = new HostTopology(config, maxConnections: 1);
            
            HostId = NetworkTransport.AddHost(topology);

            // Only when the connect call reports Ok does the receive loop start; on any other
            // result nothing further happens and no retry is made.
            ConnectionId = NetworkTransport.Connect(HostId, "127.0.0.1", localPort, 0, out error);
            Debug.Log("Connected? "+ (NetworkError)error);
            if ((NetworkError)error == NetworkError.Ok)
            {
                StartCoroutine(CommunicateCoro());                
            }                
        }

        /// <summary>
        /// Runs for the lifetime of the component, taking at most one event per half-second tick
        /// from the host.
        /// </summary>
        IEnumerator CommunicateCoro()
        {          
            while (true)
            {
                // The size is read before the loop body may change _neededBufferSize, so the call
                // and the buffer always agree for this receive.
                int bufferSize = _neededBufferSize;                
                int recConnectionId;
                int recChannelId;
                byte error;
                int dataSize;
                NetworkEventType recNetworkEvent = NetworkTransport.ReceiveFromHost(HostId, out recConnectionId, out recChannelId, _recBuffer, bufferSize, out dataSize, out error);
                if ((NetworkError)error != NetworkError.Ok)
                {
                    Debug.LogError("An error happened when receiving data: " + (NetworkError)error);
                    switch ((NetworkError)error)
                    {
                        // Example: a 300-byte message against the 256-byte buffer fails with
                        // MessageToLong, the buffer grows to 512 and the message is read on a
                        // later tick. Repeated failures keep doubling.
                        case NetworkError.MessageToLong:
                            _neededBufferSize *= 2;
                            _recBuffer = new byte[_neededBufferSize];
                            break;
                        case NetworkError.Timeout:
                            break;
                        default:
                            break;
                    }
                    // Any receive error, including timeouts, skips event handling for this tick
                    // and waits before polling again.
                    yield return new WaitForSeconds(0.5f);
                    continue;
                }
                else
                {
                    // After a successful receive the size drops back, but a grown buffer is only
                    // shrunk when the next data event reallocates it at the reset size.
                    _neededBufferSize = INIT_BUFFER_SIZE;//set it back to the init buffer
                }
                switch (recNetworkEvent)
                {
                    case NetworkEventType.ConnectEvent:
                        OnServerMonitorConnected();
                        break;
                    case NetworkEventType.DataEvent:
                        Debug.Log("They're sending us data");
                        // The whole buffer is parsed, not just dataSize bytes, because the
                        // serialized string carries its own length prefix.
                        string data = ReadSerializedString(_recBuffer);

                        Debug.Log("Server: Incoming message event received, length: " + (data == null ? 0 : data.Length));
                        ParseMessage(data);
                        // A fresh buffer per data event keeps bytes from this message out of the
                        // next one.
                        _recBuffer = new byte[_neededBufferSize];
                        break;
                    case NetworkEventType.DisconnectEvent:
                        OnServerMonitorDisconnected();
                        break;
                    default:
                        break;
                }

                yield return new WaitForSeconds(0.5f);
            }
        }

        // Reads a single string written by BinaryFormatter.Serialize: stream header, string record.
        private static string ReadSerializedString(byte[] buffer)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(buffer), System.Text.Encoding.UTF8))
            {
                // Record type 0 is the stream header; anything else means the payload was not a
                // lone serialized string, and the exception propagates out of the coroutine.
                if (reader.ReadByte() != 0)
                    throw new SerializationException("Unexpected header in server monitor message.");
                reader.ReadBytes(16); // root id, header id, major and minor version
                byte recordType = reader.ReadByte();
                // A serialized null string is encoded as record type 10 and yields null; type 6 is
                // a string object followed by its id and a length-prefixed UTF-8 value.
                if (recordType == 10)
                    return null;
                if (recordType != 6)
                    throw new SerializationException("Unexpected record in server monitor message: " + recordType);
                reader.ReadInt32(); // object id
                return reader.ReadString();
            }
        }
        

        /// <summary>
        /// Expects JSON of the form {"Commands":[{"Name":..., "Parameters":{key:[value,...]}}]};
        /// each parameter is an array and only its first element is read, except in the default
        /// branch.
        /// </summary>
        void ParseMessage(string message)
        {
            JsonData data = JsonMapper.ToObject(message);
            JsonData commands = data["Commands"];
            for (int i = 0; i < commands.Count; i++)
            {
                JsonData command = commands[i]["Name"];
                JsonData parameters = commands[i]["Parameters"];
                string playerName = string.Empty;
                switch (command.ToString())
                {
                    
                    case "start":
                        // A malformed Guid, number or missing key throws here and aborts the rest
                        // of the command list.
                        Guid scenarioGuid = new Guid(parameters["scenarioGuid"][0].ToString());
                        string saveName = parameters["saveName"][0].ToString();
                        int maxPlayers = int.Parse(parameters["maxPlayers"][0].ToString());

                        string serverPassword = string.Empty;
                        if (parameters.Keys.Contains("password"))
                        {
                            serverPassword = parameters["password"][0].ToString();
                        }

                        //Check if a Yland is to be created
                        if (parameters.Keys.Contains("ylandname"))
                        {
                            string ylandName = parameters["ylandname"][0].ToString();
                            string seed = parameters["seed"][0].ToString();
                            int location = int.Parse(parameters["location"][0].ToString());
                            string datetime = parameters["datetime"][0].ToString();
                            float dayDuration = float.Parse(parameters["dayduration"][0].ToString());
                            int randomSites = int.Parse(parameters["randomsites"][0].ToString());

                            int landCount = int.Parse(parameters["landcount"][0].ToString());
                            float landSize = float.Parse(parameters["landsize"][0].ToString());
                            float landHeight = float.Parse(parameters["landheight"][0].ToString());
                            int terrainType = int.Parse(parameters["terraintype"][0].ToString());
                            StartCreateGameWithSettings(scenarioGuid, maxPlayers, serverPassword, ylandName, seed, location, datetime, dayDuration, randomSites, landCount, landSize, landHeight, terrainType);
                        }
                        else
                        {
                            // "NEW GAME" as the save name means start from the scenario rather
                            // than load a save of that name.
                            if (saveName == "NEW GAME")
                                StartGame(scenarioGuid, maxPlayers, serverPassword);
                            else
                                StartGame(saveName, maxPlayers, serverPassword);
                        }
                        break;
                    case "ban":
                    case "kick":
                    case "promote":
                    case "demote":
                        // Example: Name "kick" with values ["Bob"] becomes the console command
                        // "/kick Bob". A null name, from a selrovelid that matches no connected
                        // player, drops the command silently.
                        playerName = GetPlayerNameFromParameters(parameters);
                        if (playerName == null)
                            break;
                        string consoleCommand = "/" + command.ToString() + " " + playerName;
                        ConsoleCommandProcessor.Process(consoleCommand);
                        break;
                    case "servername":
                        ServerName = parameters["values"][0].ToString();
                        break;
                    case "say":
                        string speech = parameters["text"][0].ToString();
                        CmdSpeak.WuMonitorSpeechBroadcast.Fire(speech);
                        break;
                    case "quit":
                        byte error;
                        // The monitor connection is closed before the game exits, whether that is
                        // by leaving the Ylands scene or by quitting outright.
                        NetworkTransport.Disconnect(HostId, ConnectionId, out error);

                        Scene activeScene = SceneManager.GetActiveScene();
                        if (activeScene.name == "Ylands")
                        {
                            CScene.CallProxy callProxy = CScene.Instance;
                            callProxy.ExitAsync();
                        }
                        else
                        {
                            Quitter.Quit();
                        }
                        
                        break;
                    default:
                        // Any other command is forwarded as a console command with its values
                        // space-separated; for example Name "time" with values ["12","30"] gives
                        // "/time 12 30", and with no values or non-object parameters the trailing
                        // space is trimmed to "/time".
                        string ingameCommand = "/" + command.ToString() + " ";
                        JsonData values = parameters.IsObject && parameters.Keys.Contains("values") ? parameters["values"] : null;
                        int valueCount = values != null ? values.Count : 0;
                        for (int j = 0; j < valueCount; j++)
                        {
                            ingameCommand += values[j].ToString() + " ";
                        }
                        ingameCommand = ingameCommand.Trim();
                        ConsoleCommandProcessor.Process(ingameCommand);
                        break;
                }                
            }
        }

        /// <summary>
        /// A selrovelid parameter takes precedence and is resolved to the connected player's name;
        /// otherwise the first entry of values is taken as the name itself.
        /// </summary>
        string GetPlayerNameFromParameters(JsonData parameters)
        {
            if (parameters.Keys.Contains("selrovelid"))
            {
                string selrovelId = parameters["selrovelid"][0].ToString();
                var player = g.GameState.Players.Values.FirstOrDefault(x => x.SelrovelID == selrovelId);
                return player != null ? player.NameTr : null;
            }
            return parameters["values"][0].ToString();
        }

        //COMMANDS
        void StartGame(string saveName,int maxPlayers, string password)
        {
            // Saves are matched by name and the first match wins, so saves sharing a name cannot
            // be told apart.
            YlandSettings save = YSaveManager.Instance.AllSaveGames.FirstOrDefault(x => x.mName == saveName);            
            if (save == null)
            {
                Debug.LogError("Save not found: " + saveName);
                return;
            }
            LaunchDedicatedServerFromSave(save, maxPlayers, password);
        }

        void StartGame(Guid scenarioGuid, int maxPlayers, string password)
        {
            ScenarioSettings scenario = YSaveManager.Instance.AllScenarioSettings.FirstOrDefault(x => x.Guid == scenarioGuid);
            LaunchDedicatedServerFromScenario(scenario, maxPlayers, password);
        }

        /// <summary>
        /// Builds a new world from the monitor's explicit parameters, generates it, creates play
        /// save data for the scenario and hands it to a DedicatedServerMode.
        /// </summary>
        void StartCreateGameWithSettings(Guid scenarioGuid, int maxPlayers, string password, string ylandName, string seed, int location, string datetime, float dayDuration, int randomSites, int landCount, float landSize, float landHeight, int terrainType)
        {
            Debug.Log("Launch Dedicated Server with settings");
            ScenarioSettings scenario = YSaveManager.Instance.AllScenarioSettings.FirstOrDefault(x => x.Guid == scenarioGuid);

            float latit;
            float longit;
            int biome;
            // Location ids 0 to 4 select a fixed coordinate and biome; any other id leaves all
            // three at 0.
            GetBiomeLatAndLong(location, out biome, out latit, out longit);

            YlandSettings ylandSetting = CMapGenerator.CreateSettings(
                name: ylandName, ysize: landSize,height: landHeight, seed: seed, lat: latit, longit: longit,
                count: landCount, biomeID: biome, landscapeID: terrainType,
                date: DateTime.ParseExact(datetime, "O", System.Globalization.CultureInfo.InvariantCulture),
                randomEnc: randomSites,multipleBiomes:false,
                scenarioGuid : scenarioGuid             
                );

            CMapGenerator gener = CMapGenerator.GenerateMapInBackground(ylandSetting);
            // Blocks the calling thread, polling every 10 ms, until background generation
            // finishes, because the result is needed before the save can be created.
            while(!gener.IsDone)
            {
                System.Threading.Thread.Sleep(10);
            }
            MapGenerationResult result = gener.GetResult();
            // The generation result must be stored in the settings before CreatePlaySave, which
            // reads them; the map texture doubles as the save screenshot.
            CMapGenerator.StoreResultToSettings(result, ylandSetting);
            ylandSetting.mTexture2D = CMapGenerator.CreateMapTexture(result);
            ylandSetting.mScreenshot = ylandSetting.mTexture2D;
            YlandSaveData saveData = CStarterScene.CreatePlaySave(scenario, ref ylandSetting);

            // Player limit and password are applied after CreatePlaySave because that call takes
            // the settings by ref and may replace the object.
            ylandSetting.mMaxConcurrentPlayers = maxPlayers;
            ylandSetting.mMpPassword = password;
            StartUp.Starter = new DedicatedServerMode(saveData);

            // With a game already running, the current scene is left first; otherwise the server
            // starts at once using the starter just assigned.
            if (ylands.g.IsGameReady)
            {
                CScene.Instance.ExitThroughEmptyScene();
            }
            else
            {
                CommonLogic.StartServer();
            }            
        }

        /// <summary>
        /// Fills all three outputs on every path, starting from zeros so an unknown location id
        /// still yields defined values.
        /// </summary>
        void GetBiomeLatAndLong(int locationId, out int biome, out float latit, out float longit)
        {
            longit = 0.0f;
            latit = 0.0f;
            biome = 0;
            switch (locationId)
            {
                case 0:
                    longit = -35.5f;
                    latit = 64.5f;
                    biome = 4;
                    break;
                case 1:
                    longit = 0.8f;
                    latit = 19.9f;
                    biome = 1;
                    break;
                case 2:
                    longit = 6.35f;
                    latit = 42.54f;
                    biome = 3;
                    break;
                case 3:
                    longit = -61.3f;
                    latit = -1.5f;
                    biome = 2;
                    break;
                case 4:
                    longit = 75.0f;
                    latit = 53.6f;
                    biome = 5;
                    break;
            }
        }

        //MESSAGING
        public static void SendMessage(ServerMonitorMessage message)
        {
            SendMessage(message.ToString());
        }

        /// <summary>
        /// Serializes the text as a single BinaryFormatter string, the framing ReadSerializedString
        /// expects on the other side, and sends the resulting bytes.
        /// </summary>
        public static void SendMessage(string message)
        {
            Debug.Log("Message length = " + (message == null ? 0 : message.Length));
            using (MemoryStream ms = new MemoryStream())
            {
                 BinaryFormatter bf = new BinaryFormatter();
                 bf.Serialize(ms,message);
                 byte[] buffer = ms.ToArray();
                 int bufferSize = buffer.Length;
                 SendMessage(buffer, bufferSize);
            }
            
        }

        public static void SendMessage(byte[] message, int length)
        {
            byte error;
            // Sends over the stored host, connection and channel; failures are only logged, never
            // retried.
            NetworkTransport.Send(HostId, ConnectionId, ChannelId, message, length, out error);
            Debug.Log("Sending a message to " + SERVER_MONITOR_PORT + " resulted in network code: "+(NetworkError)error);
        }        

        //HANDLERS

        void OnServerMonitorConnected()
        {
            UnityEngine.Debug.Log("A server monitor is connecting!");
            YSaveManager manager = YSaveManager.Instance;
            // Loads the save list if needed so the reply below reflects the saves on disk.
            manager.InitSaves();//if we haven't loaded the saves, lets do it now.
            ServerMonitorMessage message = new ServerMonitorMessage();
            ServerMonitorMessage.Command command = message.AddCommand("gameslist");
            // The monitor reads both lists, so both go even when empty.
            command.Parameters["scenarios"] = new List<string>();
            command.Parameters["savedgames"] = new List<string>();
            foreach (ScenarioSettings s in manager.AllScenarioSettings)
            {
                // Each entry is written as name, dot and Guid, so the receiver has to split on the
                // last dot when a name itself contains dots.
                command.AddParameter("scenarios", s.Name + "." + s.Guid);
            }
            foreach (YlandSettings y in manager.AllSaveGames)
            {
                command.AddParameter("savedgames", y.mName + "." + y.mScenarioGuid);
            }
            SendMessage(message.ToString());
        }

        void OnServerMonitorDisconnected()
        {
            UnityEngine.Debug.Log("Server Monitor has disconnected.");
        }        
        
        /// <summary>
        /// Reports a player leaving by name and selrovel id, the same pair the monitor can send
        /// back in a selrovelid parameter.
        /// </summary>
        public static void OnPlayerDisconnected(ServerToClientConnection arg1, Player arg2)
        {
            ServerMonitorMessage message = new ServerMonitorMessage();            
            ServerMonitorMessage.Command command = message.AddCommand("playerdisconnected");            
            command.AddParameter("name", arg2.NameTr);
            command.AddParameter("selrovelid", arg2.SelrovelID);
            SendMessage(message);
        }

        public static void OnPlayerConnected(ServerToClientConnection arg1, Player arg2)
        {
            ServerMonitorMessage message = new ServerMonitorMessage();            
            ServerMonitorMessage.Command command = message.AddCommand("playerconnected");
            command.AddParameter("name", arg2.NameTr);
            command.AddParameter("selrovelid", arg2.SelrovelID);
            SendMessage(message);

            //AUTO PROMOTES
            string adminsFile = YSaveManager.RootSaveFolder + "/admins.txt";
            try
            {
                string[] contents = File.ReadAllLines(adminsFile);
                for (int i = 0; i < contents.Length; i++)
                {
                    if (contents[i].Contains(arg2.SelrovelID))
                    {
                        ConsoleCommandProcessor.Process("/promote " + arg2.NameTr);
                    }
                }
            }
            catch { }
            
        }

        /// <summary>
        /// Sends one message with up to three commands: the scenario name, the player limit, and
        /// the current password only when one is set.
        /// </summary>
        public static void OnScenarioLoaded()
        {

            ServerMonitorMessage message = new ServerMonitorMessage();
            ServerMonitorMessage.Command command = message.AddCommand("scenarioloaded");            
            command.AddParameter("scenario", g.GameState.Scenario.Name);
            ServerMonitorMessage.Command maxPlayersCommand = message.AddCommand("maxplayers");
            maxPlayersCommand.AddValue(g.GameState.Settings.mMaxConcurrentPlayers.ToString());
            if (g.GameState.Settings.IsMpPasswordProtected())
            {
                ServerMonitorMessage.Command passwordCommand = message.AddCommand("passwordchanged");
                passwordCommand.AddValue(g.GameState.Settings.mMpPassword);
            }
            SendMessage(message);
        }

        //BOOTSTRAPPING
        public static void LaunchDedicatedServerFromSave(YlandSettings ylandSettings, int maxPlayers, string serverPassword = "")
        {
            Debug.Log("Launch Dedicated Server From Save");
            YlandSaveData saveData = YSaveManager.Instance.GetSaveData(ylandSettings);            
            ylandSettings.mMaxConcurrentPlayers = maxPlayers;
            ylandSettings.mMpPassword = serverPassword;
            StartUp.Starter = new DedicatedServerMode(saveData);

            if (g.IsGameReady)
            {
                CScene.Instance.ExitThroughEmptyScene();
            }
            else
            {
                CommonLogic.StartServer();
            }
            
        }

        /// <summary>
        /// Creates play save data for the scenario, generating a world first when the scenario does
        /// not bring one, and starts the server with it.
        /// </summary>
        public static void LaunchDedicatedServerFromScenario(ScenarioSettings scenario, int maxPlayers, string serverPassword="")
        {
            Debug.Log("Launch Dedicated Server From Scenario");
            // An empty settings object is what CreatePlaySave receives when the scenario supplies
            // its own world.
            YlandSettings ylandSetting=new YlandSettings();
            // A world the scenario does not define is generated, as the main menu's wizards generate it: explore's by its
            // own settings, any other's by the yland creator's stored values with a new seed.
            if (g.Saves.GetScenarioSaveData(scenario).LoadScenarioWorld().YlandDataType == ScenarioWorld.DataType.NONE)
            {
                CGUIPanelYlandCreator.EnsureInitStoredValues();
                CGUIPanelYlandCreator.m_StoredSeed.Value = CTools.GenerateRandomSeed();
                ylandSetting = scenario.Guid == YSaveManager.Instance.GetExploreScenario().Guid ? CMapGenerator.CreateExploreSettings() : CGUIPanelYlandCreator.CreateSettingsFromStoredValues(scenario);
                CMapGenerator gener = CMapGenerator.GenerateMapInBackground(ylandSetting);
                while(!gener.IsDone)
                {
                    System.Threading.Thread.Sleep(10);
                }
                MapGenerationResult result = gener.GetResult();
                CMapGenerator.StoreResultToSettings(result, ylandSetting);
                ylandSetting.mTexture2D = CMapGenerator.CreateMapTexture(result);
                ylandSetting.mScreenshot = ylandSetting.mTexture2D;
            }


            YlandSaveData saveData = CStarterScene.CreatePlaySave(scenario, ref ylandSetting);
            
            ylandSetting.mMaxConcurrentPlayers = maxPlayers;
            ylandSetting.mMpPassword = serverPassword;
            StartUp.Starter = new DedicatedServerMode(saveData);

            if (g.IsGameReady)
            {
                CScene.Instance.ExitThroughEmptyScene();
            }
            else
            {
                CommonLogic.StartServer();
            }            
        }
        
        /// <summary>
        /// Starts a server on a newly generated creative world with a random seed, without a player
        /// limit or password and without checking for a running game.
        /// </summary>
        public static void LaunchDedicatedServerTest()
        {
            Debug.Log("Launching dedicated server test.");
            ScenarioSettings scenario;

            scenario = g.Saves.GetCreativeScenario();

            //GENERATE A YLAND BASED ON SOME SEED
            CGUIPanelYlandCreator.EnsureInitStoredValues();
            CGUIPanelYlandCreator.m_StoredSeed.Value = CTools.GenerateRandomSeed();
            YlandSettings ylandSetting = CGUIPanelYlandCreator.CreateSettingsFromStoredValues(scenario);
            
            CMapGenerator gener = CMapGenerator.GenerateMapInBackground(ylandSetting);
            while (!gener.IsDone)
            {
                System.Threading.Thread.Sleep(10);
            }
            MapGenerationResult result = gener.GetResult();
            CMapGenerator.StoreResultToSettings(result, ylandSetting);
            ylandSetting.mTexture2D = CMapGenerator.CreateMapTexture(result);
            ylandSetting.mScreenshot = ylandSetting.mTexture2D;
            YlandSaveData saveData = CStarterScene.CreatePlaySave(scenario, ref ylandSetting);

            StartUp.Starter = new DedicatedServerMode(saveData);

            CommonLogic.StartServer();
        }

        /// <summary>
        /// Runs when the Ylands scene starts; handlers are attached only when a bridge exists, so
        /// non-dedicated sessions send nothing to a monitor.
        /// </summary>
        [ExecuteOnYlandSceneStartup]
        static void ConnectEvents()
        {
            // were using these for server monitor to link scenario in native  
            if (ServerMonitorBridge.Instance)
            {
                Server.Instance.OnPlayerControlGained += OnPlayerConnected;
                Server.Instance.OnPlayerControlLost += OnPlayerDisconnected;
                g.OnGameReady += OnScenarioLoaded;
            }
        }


    }
}
