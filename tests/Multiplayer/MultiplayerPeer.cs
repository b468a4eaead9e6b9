using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Base.GarleVex;
using UnityEngine;
using ylands;
using CStarterScene = ylands.gui.CStarterScene;

namespace Game.Tests.Multiplayer
{
    // The other game instance of a multiplayer test, in a process of its own. The gate stays in force there too, so the
    // process begins behind it in the main menu as PlaySceneTests.PlayFromMainMenu does (the game's own start,
    // Quarero.exe, ends at the gate); Mono's C# shell runs it from this assembly. There it presses Join, waits until the
    // online games list shows the hosted game, presses its entry, makes its character when asked and plays, holding the
    // keys the test tells it to hold. It writes what happens and what reaches its chat as "[peer] ..." lines on its
    // output; a message its menu shows is read out and confirmed, and each time the menu's canvas is shown again it says so.
    public sealed class MultiplayerPeer : IDisposable
    {
        public const string Account = "2";
        // Without the middleware's socket thread a long frame of one end (the guest loading the world on a busy machine)
        // is silence to the other: the ends of a test give a connection up only after a minute of silence.
        public const int ConnectionTimeout = 60000;
        readonly string _folder;
        readonly Process _process;
        readonly List<string> _lines = new List<string>();

        // Starts the peer with a Documents folder of its own; lanPort is where the host answers session queries.
        public MultiplayerPeer(int lanPort, int clientPort)
        {
            string folder = _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string call = string.Format("Game.Tests.Multiplayer.MultiplayerPeer.Join(\"{0}\", \"{1}\", {2}, {3});", folder, DefinitionsTests.ShippedResources(), lanPort, clientPort);
            var start = new ProcessStartInfo("csharp", "-r:\"" + Path.Combine(bin, "Game.Tests.dll") + "\" -e '" + call + "'")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = bin,
            };
            start.EnvironmentVariables["HOME"] = folder;
            start.EnvironmentVariables["MONO_PATH"] = bin;
            _process = Process.Start(start);
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        // Tells the peer what its player does next (a line it reads on its input, e.g. "hold W").
        public void Tell(string line)
        {
            _process.StandardInput.WriteLine(line);
            _process.StandardInput.Flush();
        }

        public string Output { get { lock (_lines) return string.Join("\n", _lines); } }

        // Runs the host's frames until the peer's output has count lines holding the text (or the time is out).
        public bool WaitFor(string text, double seconds, int count = 1)
        {
            return RunUntil(() => Count(text) >= count, seconds);
        }

        // Runs the host's frames until done (or the time is out, or the peer has ended).
        public bool RunUntil(Func<bool> done, double seconds)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < seconds && !_process.HasExited)
            {
                EngineLoop.Step(0.05f);
                System.Threading.Thread.Sleep(5);
            }
            return done();
        }

        internal int Count(string text) { lock (_lines) return _lines.Count(l => l.Contains(text)); }

        public void Dispose()
        {
            try { if (!_process.HasExited) _process.Kill(); } catch (Exception) { }
            _process.WaitForExit(5000);
            _process.Dispose();
            try { Directory.Delete(_folder, true); } catch (Exception) { }
        }

        static void Say(string line) { Console.WriteLine("[peer] " + line); }

        // Runs in the peer's process.
        public static void Join(string folder, string resources, int lanPort, int clientPort)
        {
            try
            {
                string token = Path.Combine(folder, "token");
                File.WriteAllLines(token, new[] { "user_id=" + Account, "user_name=guest", "access_token=t" });
                Start.Program.Setup(new[] { "-launcherToken", token, "-persistentdatapath:" + folder, "-datapath:" + folder,
                    "-resources:" + resources, "-i_NetClientPort:" + clientPort });
                AccountClient.Instance.LoadFromFile(null, null);
                BoltRuntimeSettings.instance.config.lanBroadcastPort = (ushort)lanPort;
                BoltRuntimeSettings.instance.config.connectionTimeout = ConnectionTimeout;
                EngineLoop.Start("Starter", typeof(Commandline).Assembly);
                // Each time it is in the main menu it presses Join, which opens the online games list browsing as it
                // opens, and presses the first game the list shows (its passphrase box left empty: the game is open).
                bool browsing = false, joined = false, ready = false, shown = false;
                var chat = new HashSet<CChat.ChatEntry>();
                var bubbles = new HashSet<string>();
                // What the test tells it ("hold KEY", "join"), read on another thread; the peer ends with the test's process.
                var told = new Queue<string>();
                new System.Threading.Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                        lock (told) told.Enqueue(line);
                    Environment.Exit(0);
                }) { IsBackground = true }.Start();
                var clock = Stopwatch.StartNew();
                while (clock.Elapsed.TotalSeconds < 600)
                {
                    EngineLoop.Step(0.05f);
                    System.Threading.Thread.Sleep(5);
                    CStarterScene menu = UnityEngine.Object.FindObjectOfType<CStarterScene>();
                    // A message the menu shows (why the connection was lost or refused) is read and confirmed.
                    if (menu != null && menu._genericMessageBox.gameObject.activeInHierarchy)
                    {
                        Say("message " + menu._genericMessageBox._message.text);
                        menu._genericMessageBox._button.onClick.Invoke();
                    }
                    if (menu != null && menu.MainCanvasObject.activeSelf != shown && (shown = !shown))
                        Say("menu shown");
                    if (menu != null && !browsing && menu.StartMenuPanel.m_JoinButton.IsActive()) // a user presses Join once the menu shows it
                    {
                        browsing = true;
                        joined = ready = false;
                        Say("menu");
                        menu.StartMenuPanel.m_JoinButton.OnSubmit(null);
                    }
                    var found = menu == null ? null : menu.m_PanelOnlineGamesList.m_GamesListParentTr.GetComponentsInChildren<ylands.gui.YGUIOnlineGameButton>().FirstOrDefault();
                    if (found != null && !joined && menu.MainCanvasObject.activeSelf) // its menu is shown
                    {
                        joined = true;
                        Say("found " + found.m_GameName.text);
                        found.OnPress();
                    }
                    if (menu == null)
                        browsing = shown = false;
                    var canvas = ylands.gui.YGUICanvas.Instance;
                    if (canvas != null && canvas._characterCreator != null && ylands.gui.g.PanelManager.Current == canvas._characterCreator)
                    {
                        Say("character");
                        // A name no random one is (the host's could match it, and /kick takes the first player so named).
                        canvas._characterCreator.SetActorName("Guest");
                        canvas._characterCreator.OnCreationDone();
                    }
                    // Each line that reaches its chat.
                    if (CSingleton<CChat>.Instance != null)
                        foreach (CChat.ChatEntry entry in CSingleton<CChat>.Instance.GetChatEntries())
                            if (chat.Add(entry))
                                Say("chat " + entry.text);
                    // Each speech bubble that comes up.
                    if (CSingleton<ylands.gui.YGUITextBubbleManager>.Instance != null)
                        foreach (var bubble in CSingleton<ylands.gui.YGUITextBubbleManager>.Instance.ActiveBubbles)
                            if (bubbles.Add(bubble.m_Text.text))
                                Say("bubble " + bubble.m_Text.text);
                    if (!ready && g.IsGameReady && g.Player != null)
                    {
                        ready = true;
                        Say("ready " + g.Player.Name);
                    }
                    lock (told)
                        while (told.Count > 0)
                        {
                            string line = told.Dequeue();
                            if (line == "join")
                                browsing = false; // it presses Join in its menu again
                            else
                                Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), line.Substring("hold ".Length)), true);
                        }
                }
            }
            catch (Exception e)
            {
                Say("failed " + e);
            }
            Environment.Exit(0);
        }
    }
}
