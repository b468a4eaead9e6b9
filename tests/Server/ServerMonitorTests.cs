using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Base.GarleVex;
using quarero.ServerMonitor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ylands;
using ylands.ServerMonitor;
using ylands.persistence;
using ServerMonitorBridge = ylands.mp.ServerMonitorBridge;

// The server monitor's buttons as its scene joins them: Start, Restart and Stop run the game's start
// (Application.dataPath + "\..\Quarero.exe") as a dedicated server, and a typed command goes to a
// connected server as JSON.
[Collection("Engine")]
public class ServerMonitorTests
{
    static readonly string[] Variables = { "HOME", "GAME_PERSISTENT_DATA_PATH" };

    static int FreeUdpPort()
    {
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
    }

    static int ProcessId(Server server)
    {
        return (int)typeof(Server).GetField("_processId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
    }

    // The started process's command line, once it has become the game's start (the fork shows the parent's at first).
    static string CommandLine(int processId)
    {
        var clock = Stopwatch.StartNew();
        string commandLine;
        do commandLine = File.ReadAllText("/proc/" + processId + "/cmdline").Replace('\0', ' ');
        while (!commandLine.Contains("Quarero.exe") && clock.ElapsedMilliseconds < 5000);
        return commandLine;
    }

    // The monitor's scene with one server on free ports, under a Documents folder of the test's own.
    internal static MainPage MonitorScene(string folder, int localPort, int remotePort)
    {
        Directory.CreateDirectory(Path.Combine(folder, "Servers"));
        File.WriteAllText(Path.Combine(folder, "Servers", "Island.json"), "{\"Name\":\"Island\",\"LocalPort\":\"" + localPort + "\",\"RemotePort\":\"" + remotePort + "\"}");
        MainPage.DataFolderPath = folder + Path.DirectorySeparatorChar;
        NetworkManager.Servers.Clear();
        // The game's scenes come first, so that they keep their build indices in this one process (Starter is 1).
        typeof(Start.Program).GetMethod("RegisterScenes", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        SceneManager.RegisterScene(Monitor.Program.SceneName, Monitor.Program.BuildScene);
        SceneManager.LoadSceneNow(Monitor.Program.SceneName);
        EngineLoop.Step(0.1f);
        return UnityEngine.Object.FindObjectOfType<MainPage>();
    }

    static void CleanUp(string dataFolderPath)
    {
        foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
            if (go != null && go.transform.parent == null) UnityEngine.Object.DestroyImmediate(go);
        foreach (Server server in NetworkManager.Servers) server.ClearConnection();
        NetworkManager.Servers.Clear();
        NetworkManager.MainPage = null;
        MainPage.DataFolderPath = dataFolderPath;
    }

    [Fact]
    public void StartRestartAndStopRunTheDedicatedServerProcess()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string dataFolderPath = MainPage.DataFolderPath;
        string[] saved = Array.ConvertAll(Variables, Environment.GetEnvironmentVariable);
        // The servers it starts run with folders of the test's own.
        Environment.SetEnvironmentVariable("HOME", folder);
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", folder);
        int localPort = FreeUdpPort(), remotePort = FreeUdpPort();
        int first = 0, second = 0;
        try
        {
            MainPage page = MonitorScene(folder, localPort, remotePort);
            Server server = NetworkManager.Servers[0];

            page.StartButton.onClick.Invoke();
            first = ProcessId(server);
            string commandLine = CommandLine(first);
            Assert.Equal(Server.ServerState.STARTING, server.State);
            Assert.Contains("Quarero.exe", commandLine);
            Assert.Contains("-dedicatedserver -localport:" + localPort + " -remoteport:" + remotePort, commandLine);

            page.RestartButton.onClick.Invoke();
            second = ProcessId(server);
            Assert.Equal(Server.ServerState.STARTING, server.State);
            Assert.NotEqual(first, second);

            page.StopButton.onClick.Invoke();
            Assert.Equal(Server.ServerState.STOPPED, server.State);
            Assert.Equal("STOPPED", page.ServerStatusText.text);
        }
        finally
        {
            foreach (int id in new[] { first, second })
                if (id != 0)
                    try { Process.GetProcessById(id).Kill(); } catch (Exception) { }
            CleanUp(dataFolderPath);
            for (int i = 0; i < Variables.Length; i++)
                Environment.SetEnvironmentVariable(Variables[i], saved[i]);
        }
    }

    // The dedicated server's side runs in this process behind the gate (its main menu with -dedicatedserver):
    // its bridge connects to the monitor, runs the typed command and the reply comes back to the server's log.
    // Restart then shows STOPPING, STOPPED, STARTING and RUNNING once a new server links.
    [Fact]
    public void TypedCommandGoesToTheServerAndItsAnswerComesBack()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        string dataFolderPath = MainPage.DataFolderPath;
        string dataPath = Application.dataPath, persistentDataPath = Application.persistentDataPath;
        string[] resources = Resources.Folders.ToArray();
        string token = Path.Combine(folder, "token");
        File.WriteAllLines(token, new[] { "user_id=1", "user_name=server", "access_token=t" });
        int localPort = FreeUdpPort(), remotePort = FreeUdpPort();
        Start.Program.Setup(new[] { "-dedicatedserver", "-localport:" + localPort, "-remoteport:" + remotePort, "-launcherToken", token,
            "-persistentdatapath:" + folder, "-datapath:" + folder, "-resources:" + DefinitionsTests.ShippedResources() });
        AccountClient.Instance.LoadFromFile(null, null);
        try
        {
            EngineLoop.Start("Starter", typeof(Commandline).Assembly);
            MainPage page = MonitorScene(folder, localPort, remotePort);
            Server server = NetworkManager.Servers[0];
            var clock = Stopwatch.StartNew();
            while (!server.IsConnected && clock.ElapsedMilliseconds < 15000)
            {
                EngineLoop.Step(0.1f);
                System.Threading.Thread.Sleep(10);
            }
            Assert.Equal("RUNNING", page.ServerStatusText.text);
            g.GameState = new GameState();

            page.CommandInputField.text = "/promote Nobody";
            page.SendCommandButton.onClick.Invoke();
            while (!server.ServerLogs.Contains("Player Nobody does not exist.") && clock.ElapsedMilliseconds < 30000)
            {
                EngineLoop.Step(0.1f);
                System.Threading.Thread.Sleep(10);
            }

            Assert.Contains("/promote Nobody", server.ServerLogs);
            Assert.Contains("Player Nobody does not exist.", server.ServerLogs);

            // Restart: the server quits, the monitor starts it again and it shows STARTING until the new server links.
            var states = new System.Collections.Generic.List<Server.ServerState>();
            server.OnServerStateChanged += (s, state) => states.Add(state);
            MainPage.DEDICATED_SERVER_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Quarero.exe"); // the data folder is the test's
            page.RestartButton.onClick.Invoke();
            Assert.True(Frames(() => states.Count >= 3), string.Join(", ", states));
            UnityEngine.Networking.NetworkTransport.RemoveHost(ServerMonitorBridge.HostId); // the old server's process is gone
            new GameObject("ServerMonitorBridge").AddComponent<ServerMonitorBridge>().StartDedicatedServer();
            Assert.True(Frames(() => server.IsConnected), string.Join(", ", states));
            Assert.Equal(new[] { Server.ServerState.STOPPING, Server.ServerState.STOPPED, Server.ServerState.STARTING, Server.ServerState.RUNNING }, states.ToArray());
        }
        finally
        {
            try { Process.GetProcessById(ProcessId(NetworkManager.Servers[0])).Kill(); } catch (Exception) { }
            typeof(EngineLoop).GetField("QuitRequested", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false); // the quit the bridge asked for
            CleanUp(dataFolderPath);
            UnityEngine.Networking.NetworkTransport.RemoveHost(ServerMonitorBridge.HostId);
            ServerMonitorBridge.ServerName = null;
            g.GameState = null;
            Commandline.Set(new string[0]);
            typeof(g).GetField("_isDedicatedServer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Application.dataPath = dataPath;
            Application.persistentDataPath = persistentDataPath;
            Resources.Folders.Clear();
            Resources.Folders.AddRange(resources);
        }
    }

    // ---- The monitor's panels: EditServer, HostGame, AdminTools ----

    static bool Frames(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.ElapsedMilliseconds < 30000)
        {
            EngineLoop.Step(0.5f);
            System.Threading.Thread.Sleep(10);
        }
        return done();
    }

    // The monitor's scene with its server connected to a dedicated server's bridge (in this process, as in
    // ServerMonitorLinkTests), whose library holds the scenario Reef and the game Gull Rock played from it.
    static void WithBridge(Action<MainPage, Server> check)
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string dataFolderPath = MainPage.DataFolderPath;
        FieldInfo dedicated = typeof(g).GetField("_isDedicatedServer", BindingFlags.NonPublic | BindingFlags.Static);
        int localPort = FreeUdpPort(), remotePort = FreeUdpPort();
        Commandline.Set(new[] { "-localport:" + localPort, "-remoteport:" + remotePort });
        if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
            typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        try
        {
            dedicated.SetValue(null, true);
            YSaveManager.Instance.InitSaves(true);
            var scenario = new ScenarioSaveData();
            scenario.SerializeScenarioSettings(new ScenarioSettings { Guid = Guid.NewGuid(), Name = "Reef" });
            YSaveManager.Instance.RegisterNewScenarioData(scenario);
            var game = new YlandSaveData();
            game.SerializeWorldAndSettings(new WorldData(new YlandSettings { mName = "Gull Rock", mScenarioGuid = scenario.LoadScenarioSettings().Guid }),
                new ObjectWriteContext(ObjectSerializationFlags.SaveLoad), false);
            YSaveManager.Instance.RegisterNewSaveData(game);
            MainPage page = MonitorScene(folder, localPort, remotePort);
            Server server = NetworkManager.Servers[0];
            new GameObject("ServerMonitorBridge").AddComponent<ServerMonitorBridge>().StartDedicatedServer();
            Assert.True(Frames(() => server.ScenarioSavesDictionary.Count > 0));

            check(page, server);
        }
        finally
        {
            dedicated.SetValue(null, false);
            YSaveManager.Instance.InitSaves(true);
            ServerMonitorBridge.ServerName = null;
            Commandline.Set(new string[0]);
            UnityEngine.Networking.NetworkTransport.RemoveHost(ServerMonitorBridge.HostId);
            CleanUp(dataFolderPath);
        }
    }

    // Edit: the new name and local port are saved in the server's JSON under its new name, the old file goes.
    [Fact]
    public void EditServerSavesNameAndPortsInItsJson()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string dataFolderPath = MainPage.DataFolderPath;
        int localPort = FreeUdpPort(), remotePort = FreeUdpPort(), newPort = FreeUdpPort();
        int oldHost = -1;
        try
        {
            MainPage page = MonitorScene(folder, localPort, remotePort);
            oldHost = NetworkManager.Servers[0].HostId;

            page.EditServerButton.onClick.Invoke();
            Assert.Equal("EDIT SERVER Island", page.EditServer.EditServerLabel.text);
            page.EditServer.NameTextField.text = "Reef";
            page.EditServer.LocalPortTextField.text = newPort.ToString();
            page.EditServer.OKButton.onClick.Invoke();

            Assert.False(File.Exists(Path.Combine(folder, "Servers", "Island.json")));
            Assert.Equal("{\"Name\":\"Reef\",\"LocalPort\":" + newPort + ",\"RemotePort\":" + remotePort + "}",
                File.ReadAllText(Path.Combine(folder, "Servers", "Reef.json")));
            Assert.True(page.gameObject.activeSelf);
            Assert.False(page.EditServer.gameObject.activeSelf);
        }
        finally
        {
            UnityEngine.Networking.NetworkTransport.RemoveHost(oldHost);
            CleanUp(dataFolderPath);
        }
    }

    // Host game: the panel lists the server's games; OK sends "start" as JSON and the dedicated server
    // launches the chosen save with the player limit and password.
    [Fact]
    public void HostGameStartsTheChosenSaveOnTheServer()
    {
        TypedConfigVariable<int> hostPort = null;
        try
        {
            WithBridge((page, server) =>
            {
                hostPort = GameConfig.FindOrCreateVariable("NetHostPort", 0, ConfigVariableFlags.ConsoleEditable);
                hostPort.Value = FreeUdpPort();
                page.HostGameButton.onClick.Invoke();
                HostGame host = page.HostGame;
                host.ScenariosDropdown.value = host.ScenariosDropdown.options.FindIndex(o => o.text.StartsWith("Reef ("));
                Assert.Equal(new[] { "NEW GAME", "Gull Rock" }, host.SavesDropdown.options.ConvertAll(o => o.text));
                host.SavesDropdown.value = 1;
                host.MaxPlayersInputField.text = "4";
                host.ServerPasswordInputField.text = "pw";

                host.OKButton.onClick.Invoke();

                Assert.Contains("Launching game...", server.ServerLogs);
                Assert.True(Frames(() => StartUp.Starter is DedicatedServerMode));
                YlandSettings save = YSaveManager.Instance.AllSaveGames.Find(s => s.mName == "Gull Rock");
                Assert.Equal(4, save.mMaxConcurrentPlayers);
                Assert.Equal("pw", save.mMpPassword);
                Assert.True(BoltNetwork.isServer);
            });
        }
        finally
        {
            // The launch's play scene, queued by the middleware's start, is not loaded.
            ((System.Collections.IList)typeof(SceneManager).GetField("s_Pending", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            StartUp.Starter = null;
            BoltLauncher.Shutdown();
            if (hostPort != null)
                hostPort.Value = 0;
        }
    }

    // Admin tools: a player the server reports is listed; Promote sends the command as JSON, the server
    // runs it and its answer comes back to the server's log.
    [Fact]
    public void AdminToolsPromoteRunsOnTheServer()
    {
        WithBridge((page, server) =>
        {
            using (var session = new ConsoleCommandTests.Session())
            {
                ServerMonitorBridge.OnPlayerConnected(null, session.Bob);
                Assert.True(Frames(() => server.Players.Count == 1));
                page.AdminToolsButton.onClick.Invoke();
                AdminTools admin = page.AdminTools;
                Assert.Equal("Bob (id-Bob)", admin.PlayersDropdown.captionText.text);

                admin.PromoteButton.onClick.Invoke();

                Assert.True(Frames(() => server.ServerLogs.Contains("Player Bob has been promoted to admin.")));
                Assert.False(admin.PromoteButton.interactable);
                Assert.True(admin.DemoteButton.interactable);
            }
        });
    }
}
