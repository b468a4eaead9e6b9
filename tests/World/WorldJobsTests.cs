using Guid = System.Guid;
using Environment = System.Environment;
using System.IO;
using System.Linq;
using System.Reflection;
using TerrainEngine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ylands;
using ylands.persistence;
using ylands.scripts;
using CGUIMap = ylands.gui.CGUIMap;
using PlaySceneTests = Game.Tests.Starts.PlaySceneTests;

namespace Game.Tests.World
{
    // Jobs that need a running world engine in a newly generated yland: those of a hosted game in the one that
    // HostedGameTests shares, the world editor's in one editor session of this class (BuildingTests' too), whose first
    // test that asks opens it and runs every job in it; each test reports its own job's outcome.
    [Collection("Engine")]
    public class WorldJobsTests
    {
        // The world engine's meshing colours the terrain with the voxels' biome colours and writes each column's top
        // colour into its block's map data; a map takes the blocks around its owner into its texture, uncovering
        // the player's surroundings.
        [Fact]
        public void TerrainColoursReachTheExploredMapAroundThePlayer() { HostedGameTests.Check("terrain"); }

        internal static void TerrainColoursAndBlocksAroundThePlayer()
        {
            TerrainBlock block = g.Player.ResidentTerrainBlock;
            Color32[] columns = block.Voxels.GetCustomData<MapBlockData>().GetColors();
            Assert.Contains(columns, c => c.a == 255 && c.r > 0);

            // The map panel lays out its tiles and starts its updater on its first frame.
            var panel = new GameObject("Map panel");
            new GameObject("Map parent").transform.parent = panel.transform;
            CGUIMap gui = panel.AddComponent<CGUIMap>();
            gui.m_TiledBackground = new GameObject("Background").AddComponent<RawImage>();
            gui.m_MapButtons = new GameObject[0];
            EngineLoop.Step(0.1f);
            try
            {
                // The map item's module, carried by the player (its owner's world is the map's world).
                var map = new YMap();
                int propertyOffset = 0;
                map.OnAttach(g.Player, ref propertyOffset);
                map.UpdateMapColors(block);
                map.UpdateMapAlphas(block, g.Player);

                Color32[] texture = map.GetTextureColors(block.Coordinates);
                Assert.Contains(texture, c => c.a == 255 && c.r > 0);
                Assert.Contains(texture, c => c.a == 0);
            }
            finally
            {
                // The scene's exit stops the updater (CScene: m_MapPanel.Finish()).
                typeof(CGUIMap).GetMethod("Finish", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(gui, null);
            }

            // At the low graphics preset the world's visibility culls the built blocks more than 96 m (flat) from the
            // player: they are reported invisible, and visible again when the preset before comes back.
            WorldVisibility visibility = g.World.Engine.GetWorldVisibility();
            var hidden = new System.Collections.Generic.List<TerrainBlock>();
            var shown = new System.Collections.Generic.List<TerrainBlock>();
            System.Action<TerrainBlock> onHidden = hidden.Add, onShown = shown.Add;
            visibility.OnBlockBecameInvisible += onHidden;
            visibility.OnBlockBecameVisible += onShown;
            GfxQualityConfig before = GfxQualityConfig.Current;
            try
            {
                GfxQualityConfig.SetCurrent(GfxQualityConfig.GetPreset(GfxQualityPresetLevel.Low));
                EngineLoop.Step(0.1f);
                Assert.NotEmpty(hidden);
                Assert.All(hidden, b => Assert.True(VectorUtil.FlatDistanceSqr(g.Player.Position, b.CenterPosition) > 96 * 96));
                GfxQualityConfig.SetCurrent(before);
                EngineLoop.Step(0.1f);
                Assert.All(hidden, b => Assert.Contains(b, shown));
            }
            finally
            {
                visibility.OnBlockBecameInvisible -= onHidden;
                visibility.OnBlockBecameVisible -= onShown;
                GfxQualityConfig.SetCurrent(before);
            }

            // The loading strategy keeps the blocks of the player's area of interest, which follows the player: moved
            // three blocks away, the block it stood in is unloaded.
            long left = BlockCoordinatePacker.Pack(g.Player.ResidentTerrainBlock.Coordinates);
            g.Player.RelocateAndOrientate(g.Player.Position + new Vector3(3 * TerrainInformation.kBlockSize, 0, 0), g.Player.EulerAngles, true);
            for (int i = 0; i < 600 && g.World.Engine.GetBlockInfo(left).CurrentState != WorldEngine.BlockState.Unloaded; i++)
                EngineLoop.Step(0.1f);
            Assert.Equal(WorldEngine.BlockState.Unloaded, g.World.Engine.GetBlockInfo(left).CurrentState);
        }

        // The character's once-a-second update in the play scene drains its survival states and runs its status
        // effects: the shipped speed effect (20 s) raises the walking speed, then expires and the speed comes back.
        [Fact]
        public void CharacterTicksDrainStatesAndExpireStatusEffects() { HostedGameTests.Check("ticks"); }

        internal static void CharacterTicks()
        {
            // The simulation starts once the loading screen has been shown for two seconds of real time.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!g.World.bSimulating && clock.Elapsed.TotalSeconds < 600)
            {
                EngineLoop.Step(0.1f);
                System.Threading.Thread.Sleep(10);
            }
            Player player = g.Player;
            float walking = player.GetAttributeValue(PlayerAttribute.SPEED_FACTOR_WALKING);
            float hunger = player.GetStateValue((int)UnitState.HUNGER).Current;
            g.DB.StatusEffects.First(x => x.Name == "SPEED").TryApplyTo(player, player);
            Assert.Equal(walking + 20f, player.GetAttributeValue(PlayerAttribute.SPEED_FACTOR_WALKING));

            for (int frame = 0; frame < 50; frame++)
                EngineLoop.Step(0.5f);

            Assert.Empty(player.StatusEffects);
            Assert.Equal(walking, player.GetAttributeValue(PlayerAttribute.SPEED_FACTOR_WALKING));
            Assert.True(player.GetStateValue((int)UnitState.HUNGER).Current < hunger);
        }

        // QA keeps copies of each game under the save folder (the test run's home): one when the hosted game starts,
        // one on each quick save and one when the scene exit ends the game.
        [Fact]
        public void QaCopiesOfTheGameAtStartQuickSaveAndEnd()
        {
            // The copies go to a folder of the test's own (other test runs share the home's QaSessionSaves).
            FieldInfo root = typeof(QaUtility).GetField("_rootQaSaveDir", BindingFlags.Static | BindingFlags.NonPublic);
            string home = null;
            string qaFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(qaFolder);
            try
            {
                PlaySceneTests.PlayFromMainMenu(new string[0], () =>
                {
                    home = (string)root.GetValue(null);
                    root.SetValue(null, qaFolder + Path.DirectorySeparatorChar);
                    PlaySceneTests.HostNewYland();
                }, () =>
                {
                    try
                    {
                        string started = Directory.GetFiles(qaFolder, "g*_beg_" + g.GameState.Settings.mName)
                            .OrderBy(File.GetLastWriteTimeUtc).Last();
                        string game = Path.GetFileName(started).Split('_')[0];
                        Assert.True(new FileInfo(started).Length > 0);

                        // The save confirmation panel's save (GameSaver is internal to the game).
                        Object saver = Object.FindObjectOfType(typeof(g).Assembly.GetType("ylands.GameSaver"));
                        saver.GetType().GetMethod("Save").Invoke(saver, new object[] { true, SaveGameCause.Manual, true });
                        var clock = System.Diagnostics.Stopwatch.StartNew();
                        while ((bool)saver.GetType().GetProperty("IsSaving").GetValue(saver) && clock.Elapsed.TotalSeconds < 30)
                        {
                            EngineLoop.Step(0.1f);
                            System.Threading.Thread.Sleep(10);
                        }
                        CGameModeManager.Instance.OnEnd();

                        Assert.True(File.Exists(Path.Combine(qaFolder, game + "_qs1_" + g.GameState.Settings.mName)));
                        Assert.True(File.Exists(Path.Combine(qaFolder, game + "_end_" + g.GameState.Settings.mName)));
                    }
                    finally
                    {
                        SaveDataLocation save = YSaveManager.Instance.GetLocationOnDisk(g.GameState.Settings);
                        if (save != null)
                            File.Delete(save.SavePath);
                    }
                });
            }
            finally
            {
                if (home != null)
                    root.SetValue(null, home);
                Directory.Delete(qaFolder, true);
            }
        }

        static System.Collections.Generic.Dictionary<string, System.Exception> s_EditorOutcomes;

        // The world editor's jobs in one session of a new yland opened in the editor, one after the other.
        internal static void CheckEditor(string job)
        {
            if (s_EditorOutcomes == null)
            {
                var outcomes = new System.Collections.Generic.Dictionary<string, System.Exception>();
                var jobs = new System.Collections.Generic.Dictionary<string, System.Action>
                {
                    { "undo", UndoAndRedoAMove },
                    { "bpsave", SaveTheSelectionAsAComposite },
                    { "bpload", Game.Tests.Building.BuildingTests.LoadAComposite },
                };
                PlaySceneTests.PlayFromMainMenu(new string[0], () => PlaySceneTests.HostNewYland((save, avatar) => new GameEditGameMode(save)), () =>
                {
                    foreach (var pair in jobs)
                    {
                        // Each job starts with nothing selected (a selection of its own would toggle off an object selected before).
                        typeof(GenesysEditor).GetMethod("SetSelection", BindingFlags.Instance | BindingFlags.NonPublic, null,
                            new[] { typeof(IEditorObject), typeof(bool) }, null).Invoke(g.Editor, new object[] { null, false });
                        try { pair.Value(); outcomes[pair.Key] = null; }
                        catch (System.Exception e) { outcomes[pair.Key] = e; }
                    }
                });
                s_EditorOutcomes = outcomes;
            }
            System.Exception failure;
            Assert.True(s_EditorOutcomes.TryGetValue(job, out failure), "the world editor did not get ready");
            if (failure != null)
                throw new System.Exception(job + " failed in the world editor", failure);
        }

        // In the world editor, the context menu's "set stored position" moves the selection to the position kept in the
        // clipboard as one history step, which undo takes back and redo does again.
        [Fact]
        public void EditorUndoAndRedoAMoveInTheWorldEditor() { CheckEditor("undo"); }

        static void UndoAndRedoAMove()
        {
            IEditorObject moved = g.Player;
            Vector3 start = moved.EPosition, target = start + new Vector3(3, 0, 4);
            typeof(GenesysEditor).GetMethod("SetSelection", BindingFlags.Instance | BindingFlags.NonPublic, null,
                new[] { typeof(IEditorObject), typeof(bool) }, null).Invoke(g.Editor, new object[] { moved, true });
            g.Editor.StorePosInClipboard(target);

            ContextMenuEntryProcessor.Entries.Single(e => e.GetType().Name == "CMSetStoredPosition").Process();
            Assert.Equal(target, moved.EPosition);

            g.Editor.Undo();
            Assert.Equal(start, moved.EPosition);
            Assert.True(g.Editor.CanRedo());

            g.Editor.Redo();
            Assert.Equal(target, moved.EPosition);
        }

        // In the world editor, /bpsave writes the selection as a blueprint under Documents/Ylands/Composites (the test
        // run's home), in the form /bpload reads back.
        [Fact]
        public void BlueprintOfTheSelectionIsSavedAsAComposite() { CheckEditor("bpsave"); }

        static void SaveTheSelectionAsAComposite()
        {
            string name = "WorldTest" + Guid.NewGuid().ToString("N");
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Ylands", "Composites", name + ".bytes");
            Game.Tests.Building.BuildingTests.WithDevCommands(() =>
            {
                try
                {
                    typeof(GenesysEditor).GetMethod("SetSelection", BindingFlags.Instance | BindingFlags.NonPublic, null,
                        new[] { typeof(IEditorObject), typeof(bool) }, null).Invoke(g.Editor, new object[] { g.Player, true });

                    ConsoleCommandProcessor.GetCommandProcessor("bpsave").Process(new ConsoleCommand.ExecutionContext { Input = name });

                    var blueprint = new Blueprint();
                    blueprint.FromBytes(File.ReadAllBytes(file));
                    Assert.Equal(name, blueprint.LoadHeader().Name);
                }
                finally
                {
                    File.Delete(file);
                }
            });
        }
    }
}

