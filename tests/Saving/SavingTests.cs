/*
 * Tests saving in the running engine. The GameSaver component refuses to save in four situations.
 * A saved world goes to bytes and back, keeping its game time, its player lookup by account and an
 * animal at its position. The running play scene fires periodic autosaves at least one period
 * apart. Each test changes global state (game state, game mode, world update dispatcher, config
 * variables, callbacks) and restores it in its finally block.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class SavingTests
{
    [Fact]
    public void SaveIsRefusedOnClientsInDebugSessionsForTheEmptyBaseWorldAndWithNoSaving()
    {
        // GameSaver is internal to the game: it is reached as the quicksave key reaches it, as a component.
        var host = new GameObject("Systems");
        // The internal type is looked up by name in the assembly of g, and AddComponent is given a
        // Type because no generic call can name it.
        var saver = host.AddComponent(typeof(g).Assembly.GetType("ylands.GameSaver"));
        MethodInfo save = saver.GetType().GetMethod("Save");
        // Arguments follow Save's parameters: true, the Manual cause, false. Each case below
        // expects null from a refused save.
        object Save() => save.Invoke(saver, new object[] { true, SaveGameCause.Manual, false });
        if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
            typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        // The NoSaving variable is found or created with default false, so the test can switch it
        // on and reset it afterwards.
        var noSaving = GameConfig.FindOrCreateVariable("NoSaving", false, ConfigVariableFlags.ConsoleEditable);
        try
        {
            // Each case sets one refusing condition and undoes it before the next, so each null
            // result tests that condition alone; the client mode comes first.
            g.GameState = new GameState();
            CGameModeManager.SetMode(new ClientGamePlayMode());
            Assert.Null(Save());
            CGameModeManager.SetMode(null);

            g.GameState.Settings.mDebugSession = true;
            Assert.Null(Save());
            g.GameState.Settings.mDebugSession = false;

            // The base-world guid refuses saving only in combination with the edit mode set next;
            // the mode is cleared again afterwards.
            g.GameState.Scenario.Guid = ScenarioSettings.EmptyWorldBaseGuid;
            CGameModeManager.SetMode(new GameEditGameMode(null));
            Assert.Null(Save());
            CGameModeManager.SetMode(null);

            // NoSaving is tried last, with no game mode set and no other refusing condition left.
            noSaving.Value = true;
            Assert.Null(Save());
        }
        finally
        {
            noSaving.Value = false;
            CGameModeManager.SetMode(null);
            g.GameState = null;
            Object.DestroyImmediate(host);
        }
    }

    // The shipped deer (800) in the world, as a generated yland places them, loads back where it was, and the player
    // with its account.
    [Fact]
    public void ASavedGameTellsWhoPlayedItAndWhenWithoutLoadingTheWorldAndLoadsWithItsDeer()
    {
        // New definitions are written and the data source reloaded; both are removed in finally.
        string definitions = DefinitionsTests.NewDefinitions();
        DataSource.Reload();
        var dispatcher = WorldUpdateDispatcher.CurrentDispatcher;
        // The empty dispatcher stands in while the player and the animal are added to the world,
        // and the previous one is restored in finally.
        WorldUpdateDispatcher.CurrentDispatcher = EmptyWorldUpdateDispatcher.Instance;
        try
        {
            var world = new WorldData(new YlandSettings { mName = "Cove" });
            world.GameTimeSeconds = 7200f;
            var player = Player.Create(Vector3.zero, Quaternion.identity, new CharacterBodyDescriptor(), "Ann", default(Suid));
            player.SelrovelID = "account-1";
            player.AddToWorld(world, null);
            Animal.Create(new AssetID(800), new Vector3(3, 1, 4), Quaternion.identity, default(EntityVariantDescriptor)).AddToWorld(world, null);
            var save = new YlandSaveData();
            save.SerializeWorldAndSettings(world, new ObjectWriteContext(ObjectSerializationFlags.SaveLoad), false);

            var listed = new YlandSaveData();
            // Going through ToBytes and FromBytes into a new object means every read below works
            // only on serialized data.
            listed.FromBytes(save.ToBytes());
            var info = listed.LoadMinimalWorldInfo();

            Assert.Equal(7200f, info.GameTimeSeconds);
            Assert.Equal("Ann", listed.FindAvatarInfo("account-1").Name);
            // An account that played no part in the world gives null, not an empty avatar.
            Assert.Null(listed.FindAvatarInfo("account-2"));
            WorldData loaded = listed.LoadWorld(ObjectSerializationFlags.SaveLoad, false);
            Assert.Contains(loaded._entities.Values, e => e is Animal && e.Prototype.ID == new AssetID(800) && e.Position == new Vector3(3, 1, 4));
            Assert.Equal("account-1", Assert.Single(loaded._players.Values).SelrovelID); // as a loaded game finds its player
        }
        finally
        {
            WorldUpdateDispatcher.CurrentDispatcher = dispatcher;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }

    // In the running play scene the game autosaves each period (the setting, 180 s by default; 3 s here), counted from
    // the capture of the last save: the save at start, then autosaves no sooner than a period apart.
    [Fact]
    public void AutosaveComesEachPeriodAfterTheLastSave()
    {
        // The current period and enabled flag are kept so finally can restore them.
        float period = CvarAutoSavePeriodSeconds.Value;
        bool enabled = CvarbAutoSaveEnabled.Value;
        var autosaves = new List<float>();
        // Only PeriodicAutosave causes are timed, so the save at start and any manual save are not
        // counted.
        System.Action<SaveGameCause> onSave = cause => { if (cause == SaveGameCause.PeriodicAutosave) autosaves.Add(Time.realtimeSinceStartup); };
        try
        {
            Game.Tests.Starts.PlaySceneTests.PlayFromMainMenu(new string[0], () => Game.Tests.Starts.PlayModeTests.HostEmptyWorldGame(), () =>
            {
                CvarAutoSavePeriodSeconds.Value = 3f; // the settings are read as the game starts
                CvarbAutoSaveEnabled.Value = true;
                LocalCallbacks.OnSaveStart += onSave;
                var clock = System.Diagnostics.Stopwatch.StartNew();
                // The loop stops at two autosaves or after 30 s of wall-clock time. Each pass
                // advances the engine by 0.1 s and sleeps 5 ms.
                while (autosaves.Count < 2 && clock.Elapsed.TotalSeconds < 30)
                {
                    EngineLoop.Step(0.1f);
                    System.Threading.Thread.Sleep(5);
                }

                Assert.Equal(2, autosaves.Count);
                // With a 3 s period the gap must be at least 3 s; the upper bound of 10 leaves
                // room for frame timing.
                Assert.InRange(autosaves[1] - autosaves[0], 3f, 10f);
            });
        }
        finally
        {
            LocalCallbacks.OnSaveStart -= onSave;
            CvarAutoSavePeriodSeconds.Value = period;
            CvarbAutoSaveEnabled.Value = enabled;
        }
    }
}
