using System.Reflection;
using Xunit;
using ylands;

public class ConsoleCommandTests
{
    // The processor table is built once per process from the AllowDevCommands setting; each test rebuilds it.
    static void LoadCommands(bool allowDevCommands)
    {
        if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
            typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        GameConfig.FindOrCreateVariable("AllowDevCommands", false, ConfigVariableFlags.ConsoleEditable).Value = allowDevCommands;
        typeof(ConsoleCommandProcessor).GetField("_command2Processor", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        ConsoleCommandProcessor.LoadProcessors();
    }

    static string Run(string command)
    {
        var context = new ConsoleCommand.ExecutionContext { Input = string.Empty };
        ConsoleCommandProcessor.GetCommandProcessor(command).Process(context);
        return string.Join("\n", context.Responses.ConvertAll(r => r.Text));
    }

    [Fact]
    public void CmdListNamesPublicCommandsAndAnAliasRunsItsTarget()
    {
        LoadCommands(false);

        string list = Run("cmdlist");
        Assert.StartsWith("Available commands:", list);
        Assert.Contains("\nkillme ", list);
        Assert.DoesNotContain("killself", list);
        Assert.Equal("CKillMe", ConsoleCommandProcessor.GetCommandProcessor("killself").GetType().Name);
    }

    [Fact]
    public void DevCommandsAreFoundOnlyWhenAllowed()
    {
        LoadCommands(false);
        Assert.Null(ConsoleCommandProcessor.GetCommandProcessor("haiku"));

        LoadCommands(true);
        Assert.Contains("Refrigerator.", Run("haiku"));
        LoadCommands(false);
    }
}
