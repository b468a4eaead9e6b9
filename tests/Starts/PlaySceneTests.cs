using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Base.GarleVex;
using UnityEngine;
using Xunit;
using ylands;
using ylands.mp;
using ylands.persistence;
using CGUIPanelYlandCreator = ylands.gui.CGUIPanelYlandCreator;
using CStarterScene = ylands.gui.CStarterScene;

namespace Game.Tests.Starts
{
    [Collection("Engine")]
    public class PlaySceneTests
    {
        // Behind the gate: a newly generated yland of the built-in creative scenario, hosted for play as the new-game
        // wizard hosts it (CStarterScene.HostYlandForPlay), comes up ready with the world engine generating blocks (in
        // the hosted game that HostedGameTests shares).
        [Fact]
        public void HostedNewWorldBecomesReady() { HostedGameTests.Check("ready"); }

        internal static void NewWorldIsReady()
        {
            Assert.True(g.IsGameReady);
            Assert.True(g.World.Engine.GetLoadedBlockCount() > 0);
            Assert.NotNull(g.Player);
        }

        // A newly generated yland of the built-in creative scenario, hosted for play as the new-game wizard hosts it.
        internal static void HostNewYland()
        {
            HostNewYland((save, avatar) => new HostGamePlayMode(save, avatar));
        }

        // The same, in the mode that mode makes of the new yland's save and the player's avatar (e.g. the world editor).
        internal static void HostNewYland(Func<YlandSaveData, ScenarioAvatarDescriptor, IGameMode> mode)
        {
            ScenarioSettings scenario = g.Saves.AllScenarioSettings.First(x => x.Guid == YSaveManager.CreativeGuid);
            YlandSettings settings = GenerateYland(scenario);
            YlandSaveData playSave = CStarterScene.CreatePlaySave(scenario, ref settings);
            var avatar = new ScenarioAvatarDescriptor { RoleId = scenario.PlayerRoles[0].Uid };
            PlayerSetupUtility.GenerateRandomAvatarData(out avatar.Character, out avatar.Name);
            StartUp.Starter = mode(playSave, avatar);
            CommonLogic.StartServer();
        }

        // A new yland for that scenario as the yland creator generates it from its stored choices.
        internal static YlandSettings GenerateYland(ScenarioSettings scenario)
        {
            YlandSettings settings = CGUIPanelYlandCreator.CreateSettingsFromStoredValues(scenario);
            CMapGenerator generator = CMapGenerator.GenerateMapInBackground(settings);
            while (!generator.IsDone)
                System.Threading.Thread.Sleep(10);
            CMapGenerator.StoreResultToSettings(generator.GetResult(), settings);
            return settings;
        }

        // In the main menu (InMainMenu), where the new-yland creator's choice is the shipped biome area with the creator's
        // first seed (the new-game wizard and the dedicated server's test leave a random one), host hands a game
        // to the play scene, whose frames then run until the game is ready (the world engine generates the blocks on its
        // worker threads) and its world simulates (the animals' AI runs from then on), and check looks at it. The session then ends as the scene exit ends it (CScene.ExitProcessCoro),
        // less its panels.
        internal static void PlayFromMainMenu(string[] args, Action host, Action check)
        {
            InMainMenu(args, () =>
            {
                CGUIPanelYlandCreator.EnsureInitStoredValues();
                CGUIPanelYlandCreator.m_StoredBiomeAreaID.Value = 1;
                CGUIPanelYlandCreator.m_StoredSeed.Value = string.Empty;
                host();
                var clock = System.Diagnostics.Stopwatch.StartNew();
                while (!(g.IsGameReady && g.World.bSimulating) && clock.Elapsed.TotalSeconds < 600)
                {
                    EngineLoop.Step(0.1f);
                    System.Threading.Thread.Sleep(5);
                }
                check();
            });
        }

        // The text prompt, once shown (a script's question, a sign's text, a tamed horse's name): its answer typed and
        // confirmed as a user does (the prompt's confirm button, then the confirmation's OK).
        internal static void Answer(string text)
        {
            ylands.gui.CGUITextInput prompt = ylands.gui.g.YCanvasGUI.TextInputPanel;
            for (int i = 0; i < 20 && ylands.gui.g.PanelManager.Current != prompt; i++) EngineLoop.Step(0.05f);
            Assert.Same(prompt, ylands.gui.g.PanelManager.Current);
            prompt.m_InputField.text = text;
            System.Threading.Thread.Sleep(300); // the prompt ignores a confirmation that comes with the key that opened it
            prompt.OnSubmit();
            for (int i = 0; i < 2; i++) EngineLoop.Step(0.05f);
            Assert.Same(ylands.gui.g.YCanvasGUI.ConfirmationPanel, ylands.gui.g.PanelManager.Current);
            ylands.gui.g.YCanvasGUI.ConfirmationPanel.OnOK();
            CController.SkipEnterChat = 0; // OnOK stands for the confirming Enter, whose skip this is: with a panel open (PlayerCommandSceneTests' chest leaves the character panel) the panels take the keys and no Enter reaches the chat key
            for (int i = 0; i < 4; i++) EngineLoop.Step(0.05f);
        }

        // The scenes' objects, all disabled before any is destroyed, as the engine quits; the loaded prefabs (assets) stay, as the engine keeps them.
        internal static void DestroySceneObjects()
        {
            FieldInfo isAsset = typeof(GameObject).GetField("m_IsAsset", BindingFlags.NonPublic | BindingFlags.Instance);
            GameObject[] roots = Resources.FindObjectsOfTypeAll<GameObject>().Where(go => go != null && go.transform.parent == null && !(bool)isAsset.GetValue(go)).ToArray();
            foreach (GameObject go in roots) go.SetActive(false);
            foreach (GameObject go in roots) UnityEngine.Object.DestroyImmediate(go);
        }

        // Begins behind the gate (with the music that scene 0 leaves) in the main menu with the given
        // command line and runs test there; then ends the session and removes what it left.
        internal static void InMainMenu(string[] args, Action test)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string token = Path.Combine(folder, "token");
            File.WriteAllLines(token, new[] { "user_id=1", "user_name=host", "access_token=t" });
            string dataPath = Application.dataPath, persistentDataPath = Application.persistentDataPath;
            Start.Program.Setup(args.Concat(new[] { "-launcherToken", token, "-persistentdatapath:" + folder, "-datapath:" + folder,
                "-resources:" + DefinitionsTests.ShippedResources() }).ToArray());
            AccountClient.Instance.LoadFromFile(null, null);
            BoltLauncher.Shutdown(); // a server that an earlier test left running
            // The definitions are loaded anew and begin play, as the program's are: their load begins play once per process, so
            // the definitions of a test's reload would never begin it (a ship would get no parts).
            DataSource.m_PlayBegun = false;
            DataSource.Reload();
            // The built-in scenarios are parsed again from the shipped resources: a test without them may have read the saves first.
            typeof(YSaveManager).GetField("_builtInScenarioCache", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(YSaveManager.Instance, null);
            // The saves go under the user's Documents, which Mono takes from HOME when the process starts: the files
            // that the session writes there are removed after it.
            string saves = YSaveManager.RootSaveFolder;
            var kept = Directory.Exists(saves) ? Directory.GetFiles(saves, "*", SearchOption.AllDirectories) : new string[0];
            try
            {
                EngineLoop.Start("Starter", typeof(Commandline).Assembly);
                Start.Program.BuildPreloaderMusic(CMasterMixer.Instance.GroupMusic);
                EngineLoop.Step(0.1f);
                test();
            }
            finally
            {
                if (g.GameState != null) g.SetCurrentPhase(GameLifecyclePhase.CleaningUp); // a session was played
                CommonLogic.Shutdown();
                TaskExecutor.Shutdown();
                // The scene's exit stops the map's updater thread; left running, each session's thread (and what its stack holds) stays.
                ylands.gui.CGUIMap map = ylands.gui.g.YCanvasGUI != null ? ylands.gui.g.YCanvasGUI.m_MapPanel : null;
                if (map != null) typeof(ylands.gui.CGUIMap).GetMethod("Finish", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(map, null);
                CGameModeManager.SetMode(null);
                // The edit mode's end (a user's exit) unsubscribes its tool manager from the catalogue; SetMode(null) does not.
                ylands.gui.YGUIEditor.OnCatalogEntrySelected = delegate { };
                PersistentBiomeData.ClearCachedData();
                PersistentCaveBiomeData.ClearCachedData();
                g.ClearGlobalsOnEndPlay();
                WorldUpdateSubscription.ClearAllSubscribers(); // as the next session's start clears them (the chat's among them)
                g._currentPhase = GameLifecyclePhase.None;
                DestroySceneObjects();
                // The engine keeps a ScriptableObject until it is destroyed: one a test made (a LockShooting holds its player) would keep the session's world.
                foreach (ScriptableObject made in Resources.FindObjectsOfTypeAll<ScriptableObject>())
                    UnityEngine.Object.DestroyImmediate(made);
                Commandline.Set(new string[0]);
                Application.dataPath = dataPath; // later tests find the programs beside the build again
                Application.persistentDataPath = persistentDataPath;
                if (Directory.Exists(saves))
                    foreach (string file in Directory.GetFiles(saves, "*", SearchOption.AllDirectories).Except(kept))
                        File.Delete(file);
                typeof(g).GetField("_isDedicatedServer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            }
        }
    }
}
