/*
 * Runs developer console commands the way a game started with the dev-commands flag would. Run
 * points saves at a fresh temp folder, sets the flag, reloads the configuration and the command
 * table, and processes one command into a context whose responses the tests check. Its finally
 * block clears the flag and reloads again, so the tests after it find no dev commands. The tests
 * save and restore any shared game state they change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using ylands;
using Xunit;

// The developer console commands tested here, as a game started with -b_AllowDevCommands:1 finds them.
[Collection("Engine")]
public class DevCommandTests
{
    static ConsoleCommand.ExecutionContext Run(string command, string input)
    {
        // A new Guid gives each run its own empty data folder, so nothing written by an earlier
        // run is read back.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "dev-cc-" + Guid.NewGuid().ToString("N"));
        Commandline.Set(new[] { "-b_AllowDevCommands:1" });
        try
        {
            LoadCommands();
            var context = new ConsoleCommand.ExecutionContext { Input = input };
            ConsoleCommandProcessor.GetCommandProcessor(command).Process(context);
            return context;
        }
        finally
        {
            // The flag is cleared and the commands loaded again so that other tests in the
            // collection run without dev commands.
            Commandline.Set(new string[0]);
            LoadCommands();
        }
    }

    // The configuration is read and the commands found as at start.
    static void LoadCommands()
    {
        // The private static initializer runs again here so the configuration is read from the
        // command line just set.
        typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        foreach (var name in new[] { "_command2Processor", "_processor2Command" })
            typeof(ConsoleCommandProcessor).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        ConsoleCommandProcessor.LoadProcessors();
    }

    [Fact]
    public void LogTimersTurnsTheTimerQueueLoggingOnAndOff()
    {
        // This handle to the private field lets the finally block switch logging off whatever the
        // asserts do.
        var on = typeof(WorldTimer).GetField("debugDumpQueue", BindingFlags.NonPublic | BindingFlags.Static);
        try
        {
            // Spaces around the 1 are accepted. In the next call, "yes" only gets the usage reply
            // and leaves logging on.
            Assert.Equal("timer logging: on", Run("logtimers", " 1 ").Responses[0].Text);
            Assert.True(WorldTimer.DebugDumpQueue);
            Assert.Equal("usage: /logtimers 1|0 to enable/disable timer logging", Run("logtimers", "yes").Responses[0].Text);
            Assert.True(WorldTimer.DebugDumpQueue);
        }
        finally
        {
            on.SetValue(null, false);
        }
    }

    // The local player's knowhow goes through the save and comes back the same: an item it met and no longer
    // carries is known only from what was written.
    [Fact]
    public void TpksFindsTheLocalPlayersKnowhowTheSameAfterTheSave()
    {
        string definitions = DefinitionsTests.LoadWithEntity(121, "FLINT",
            "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>10</MaxStackCount></object></entry>");
        var dispatcher = WorldUpdateDispatcher.CurrentDispatcher;
        // The empty dispatcher stands in while the test runs, and the finally block puts the saved
        // one back.
        WorldUpdateDispatcher.CurrentDispatcher = EmptyWorldUpdateDispatcher.Instance;
        var state = g.GameState;
        var local = g.LocalState;
        try
        {
            g.GameState = new GameState();
            g.LocalState = new ClientGameState(g.GameState, new Queue<WorldUpdate>(), null, null);
            var player = new Player();
            var flint = g.DB.GetItem(new AssetID(121));
            flint.EntityPrototype.Class = TagSet.Get(); // of no class
            player._inventory.Slots[0] = Item.Create(flint, 1);
            typeof(Player).GetProperty("KnowHow").SetValue(player, new PlayerKnowhow(player)); // as Player.Create gives it
            player._inventory.Slots[0] = null;
            g.LocalState.ChangeLocalPlayer(player);

            // tpks gives no reply when the knowhow read back matches the live one.
            Assert.Empty(Run("tpks", string.Empty).Responses);
        }
        finally
        {
            g.LocalState = local;
            g.GameState = state;
            WorldUpdateDispatcher.CurrentDispatcher = dispatcher;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
