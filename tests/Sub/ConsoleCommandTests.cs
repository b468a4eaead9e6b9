using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using ylands;
using Xunit;

public class ConsoleCommandTests
{
    static ConsoleCommandTests()
    {
        // The game's configuration is read when the commands are loaded, as at start.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "cc-test-" + Guid.NewGuid().ToString("N"));
        typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
    }

    [Fact]
    public void ModerationCommandsAreFoundAndListed()
    {
        var context = new ConsoleCommand.ExecutionContext { Input = string.Empty };

        ConsoleCommandProcessor.GetCommandProcessor("cmdlist").Process(context);

        string list = context.Responses[0].Text;
        foreach (string command in new[] { "ban", "kick", "promote", "demote", "maxplayers", "password" })
        {
            Assert.Contains("\n" + command + " ", list);
        }
    }

    [Fact]
    public void MasterPromotesOnlyPlayersInTheGame()
    {
        g.GameState = new GameState();
        var context = new ConsoleCommand.ExecutionContext { Input = "Nobody" };

        ConsoleCommandProcessor.GetCommandProcessor("promote").Process(context);

        Assert.Equal("Player Nobody does not exist.", context.Responses[0].Text);
    }
}
