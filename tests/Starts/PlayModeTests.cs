using System.Linq;
using Xunit;
using ylands;
using ylands.mp;
using ylands.persistence;

namespace Game.Tests.Starts
{
    [Collection("Engine")]
    public class PlayModeTests
    {
        // The dedicated server's test launch from the main menu (a new yland of the creative scenario in
        // DedicatedServerMode) comes up ready, with its world engine running and no local player or UI (blocks load
        // around the players who join). The server monitor on its -localport hears of the loaded scenario; its Stop
        // ("quit" to a running server) has the server leave the play scene and quit.
        [Fact]
        public void DedicatedServerOnNewWorldBecomesReady()
        {
            string dataFolderPath = quarero.ServerMonitor.MainPage.DataFolderPath;
            quarero.ServerMonitor.MainPage.DataFolderPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName()) + "/";
            ylands.ServerMonitor.Server monitored = null;
            int local = Multiplayer.MultiplayerJoinTests.FreeUdpPort(), remote = Multiplayer.MultiplayerJoinTests.FreeUdpPort(); // ports no other game here holds
            try
            {
                PlaySceneTests.PlayFromMainMenu(new[] { "-dedicatedserver", "-localport:" + local, "-remoteport:" + remote }, () =>
                {
                    // The monitor, a program of its own, outlives the game's scenes.
                    UnityEngine.Object.DontDestroyOnLoad(new UnityEngine.GameObject("NetworkManager", typeof(quarero.ServerMonitor.NetworkManager)));
                    quarero.ServerMonitor.NetworkManager.Servers.Add(monitored = new ylands.ServerMonitor.Server("Island", (ushort)local, (ushort)remote));
                    ServerMonitorBridge.LaunchDedicatedServerTest();
                }, () =>
                {
                    Assert.True(g.IsGameReady);
                    Assert.IsType<DedicatedServerMode>(g.Mode);
                    Assert.Null(g.LocalState);
                    Assert.NotNull(g.World.Engine);

                    string scenario = g.GameState.Scenario.Name;
                    for (int frame = 0; frame < 100 && monitored.CurrentGameName != scenario; frame++)
                        UnityEngine.EngineLoop.Step(0.1f);
                    Assert.Equal(scenario, monitored.CurrentGameName);

                    monitored.StopServer();
                    for (int frame = 0; frame < 600 && !(ApplicationQuit.Instance.PermitQuit && monitored.State == ylands.ServerMonitor.Server.ServerState.STOPPED); frame++)
                        UnityEngine.EngineLoop.Step(0.1f);
                    Assert.True(ApplicationQuit.Instance.PermitQuit);
                    Assert.Equal(ylands.ServerMonitor.Server.ServerState.STOPPED, monitored.State);
                });
            }
            finally
            {
                if (monitored != null) monitored.ClearConnection();
                quarero.ServerMonitor.NetworkManager.Servers.Clear();
                if (System.IO.Directory.Exists(quarero.ServerMonitor.MainPage.DataFolderPath))
                    System.IO.Directory.Delete(quarero.ServerMonitor.MainPage.DataFolderPath, true);
                quarero.ServerMonitor.MainPage.DataFolderPath = dataFolderPath;
            }
        }

        // A new scenario made from the editor's empty world base (ScenarioBases/EMPTYWORLDBASE.yland) opens in the scenario
        // editor, as the empty scene hands it on, and comes up ready on a world of no generated terrain.
        [Fact]
        public void ScenarioEditorOnNewEmptyWorldBecomesReady()
        {
            PlaySceneTests.PlayFromMainMenu(new string[0], EditNewEmptyWorldScenario, () =>
            {
                Assert.True(g.IsGameReady);
                Assert.True(g.IsScenarioEditorMode);
                Assert.Equal(ScenarioSettings.EmptyWorldBaseGuid, g.GameState.Scenario.Guid);
                Assert.True(g.GameState.Settings.NoGeneratedTerrain);
            });
        }

        // Opens a new scenario of the editor's empty world base in the scenario editor, as the empty scene hands it on.
        internal static void EditNewEmptyWorldScenario()
        {
            ScenarioSettings scenario = YSaveManager.Instance.AddEmptyWorldScenario();
            StartUp.Starter = new GameScenarioEditMode(g.Saves.GetScenarioSaveData(scenario));
            CommonLogic.StartServer();
        }

        // The scenario editor's test play (DebugScenarioGamePlayMode) of a new empty-world scenario, as the editor hands it
        // to the empty scene, plays a temporary game of it that comes up ready with the player of the chosen role.
        [Fact]
        public void EditorTestPlayOfNewScenarioBecomesReady()
        {
            PlaySceneTests.PlayFromMainMenu(new string[0], () =>
            {
                ScenarioSettings scenario = YSaveManager.Instance.AddEmptyWorldScenario();
                StartUp.Starter = new DebugScenarioGamePlayMode(scenario, scenario.PlayerRoles[0].Uid, false, UnityEngine.Vector3.zero, UnityEngine.Vector3.zero);
                CommonLogic.StartServer();
            }, () =>
            {
                Assert.True(g.IsGameReady);
                Assert.IsType<DebugScenarioGamePlayMode>(g.Mode);
                Assert.Equal(g.GameState.Scenario.PlayerRoles[0].Uid, g.Player.ScenarioRoleID);
            });
        }
        // A game hosted from the empty world base, opened in the game editor (GameEditGameMode) as the saved-games list
        // opens it, comes up ready in editor mode on that save's world.
        [Fact]
        public void GameEditorOnSavedGameBecomesReady()
        {
            PlaySceneTests.PlayFromMainMenu(new string[0], () =>
            {
                ScenarioSettings scenario = YSaveManager.Instance.AddEmptyWorldScenario();
                YlandSettings settings = YSaveManager.Instance.GetScenarioSaveData(scenario).LoadScenarioWorld().ExactYland.LoadSettings();
                YlandSaveData save = ylands.gui.CStarterScene.CreatePlaySave(scenario, ref settings);
                StartUp.Starter = new GameEditGameMode(save);
                CommonLogic.StartServer();
            }, () =>
            {
                Assert.True(g.IsGameReady);
                Assert.True(g.IsGameEditorMode);
                Assert.IsType<GameEditGameMode>(g.Mode);
            });
        }

        // The quick start into the most recent game (DevLoadLastSave, a play scene object): a saved game, recorded as
        // last played (CvarLastPlayedGame) as hosting it records it, is hosted again and comes up ready on that save.
        [Fact]
        public void DevLoadLastSaveHostsLastPlayedSave()
        {
            string last = CvarLastPlayedGame.Value;
            System.Guid guid = System.Guid.Empty;
            try
            {
                PlaySceneTests.PlayFromMainMenu(new string[0], () =>
                {
                    ScenarioSettings scenario = YSaveManager.Instance.AddEmptyWorldScenario();
                    YlandSettings settings = YSaveManager.Instance.GetScenarioSaveData(scenario).LoadScenarioWorld().ExactYland.LoadSettings();
                    guid = ylands.gui.CStarterScene.CreatePlaySave(scenario, ref settings).LoadSettings().mGuid;
                    CvarLastPlayedGame.Set(ylands.RecentPlayType.Play, guid);
                    // DevLoadLastSave is internal to the game: added by its name, as a scene holds it.
                    new UnityEngine.GameObject("DevLoadLastSave").AddComponent(typeof(g).Assembly.GetType("ylands.DevLoadLastSave"));
                }, () =>
                {
                    Assert.True(g.IsGameReady);
                    Assert.Equal(guid, Assert.IsType<HostGamePlayMode>(g.Mode).GetSaveData().LoadSettings().mGuid);
                });
            }
            finally
            {
                CvarLastPlayedGame.Variable.ValueAsObject = last;
            }
        }

        // The quicksave key (F10 as the keyboard bindings map it) in the running play scene saves the hosted game again
        // (GameSaver, reached through the frame's input): the file that the save at start wrote is written anew, with the
        // time of this save.
        [Fact]
        public void QuicksaveKeyWritesTheRunningGameToItsFile()
        {
            System.Guid guid = System.Guid.Empty;
            PlaySceneTests.PlayFromMainMenu(new string[0], () => guid = HostEmptyWorldGame(), () =>
            {
                // GameSaver is internal to the game: reached as the scene holds it.
                UnityEngine.Object saver = UnityEngine.Object.FindObjectOfType(typeof(g).Assembly.GetType("ylands.GameSaver"));
                WaitForSave(saver); // the save at start
                System.DateTime before = ReadSave(guid).LoadSettings().mModifiedDateTime;

                for (int frame = 0; frame < 5; frame++) // the player's input runs a few frames
                    UnityEngine.EngineLoop.Step(0.1f);
                UnityEngine.Input.SetKey(UnityEngine.KeyCode.F10, true);
                UnityEngine.EngineLoop.Step(0.1f);
                UnityEngine.Input.SetKey(UnityEngine.KeyCode.F10, false);
                UnityEngine.EngineLoop.Step(0.1f);
                WaitForSave(saver);

                Assert.True(ReadSave(guid).LoadSettings().mModifiedDateTime > before);
            });
        }

        // Hosts a new game of the editor's empty world base for play, as the saved-games list hosts it; gives the save's id.
        internal static System.Guid HostEmptyWorldGame()
        {
            ScenarioSettings scenario = YSaveManager.Instance.AddEmptyWorldScenario();
            YlandSettings settings = YSaveManager.Instance.GetScenarioSaveData(scenario).LoadScenarioWorld().ExactYland.LoadSettings();
            YlandSaveData save = ylands.gui.CStarterScene.CreatePlaySave(scenario, ref settings);
            StartUp.Starter = new HostGamePlayMode(save, new ScenarioAvatarDescriptor { RoleId = scenario.PlayerRoles[0].Uid });
            CommonLogic.StartServer();
            return save.LoadSettings().mGuid;
        }

        // Runs frames while the game saver's save is under way.
        static void WaitForSave(UnityEngine.Object saver)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while ((bool)saver.GetType().GetProperty("IsSaving").GetValue(saver) && clock.Elapsed.TotalSeconds < 60)
            {
                UnityEngine.EngineLoop.Step(0.1f);
                System.Threading.Thread.Sleep(5);
            }
        }

        // The hosted game's save as its file on disk holds it.
        static YlandSaveData ReadSave(System.Guid guid)
        {
            return System.IO.Directory.GetFiles(YSaveManager.RootSaveFolder, "*" + YSaveManager.PlaysSufix, System.IO.SearchOption.AllDirectories)
                .Select(file => { var data = new YlandSaveData(); data.FromBytes(System.IO.File.ReadAllBytes(file)); return data; })
                .Single(data => data.LoadSettings().mGuid == guid);
        }
    }
}
