/*
 * Tests console command lookup and the chat path that runs commands. LoadCommands sets the
 * AllowDevCommands config variable, clears the cached processor table by reflection and reloads
 * it, so every test sees only the commands its setting allows. Run looks up a processor by name,
 * runs it on a context with empty input and joins the response texts with newlines. The chat test
 * builds a chat with its console and canvas through OpenChat, types into it, and always tears the
 * objects and singletons down again through CloseChat in a finally block.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ylands;
using ylands.gui;

public class ChatCommandTests
{
    // The processor table is built once per process from the AllowDevCommands setting; each test rebuilds it.
    static void LoadCommands(bool allowDevCommands)
    {
        // The config variable table is read by reflection, and the static init hook is invoked
        // only while it is still null, so FindOrCreateVariable below has a table to work on.
        if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
            typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        GameConfig.FindOrCreateVariable("AllowDevCommands", false, ConfigVariableFlags.ConsoleEditable).Value = allowDevCommands;
        // Nulling the cached table makes LoadProcessors rebuild it with the setting just written;
        // otherwise the table from a previous test's setting would stay.
        typeof(ConsoleCommandProcessor).GetField("_command2Processor", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        ConsoleCommandProcessor.LoadProcessors();
    }

    static string Run(string command)
    {
        // The command is resolved by name in GetCommandProcessor, so the context only has to
        // collect the responses.
        var context = new ConsoleCommand.ExecutionContext { Input = string.Empty };
        ConsoleCommandProcessor.GetCommandProcessor(command).Process(context);
        // Responses are joined with "\n", so a listed command that is not first appears as "\n"
        // followed by its name, as the cmdlist check relies on.
        return string.Join("\n", context.Responses.ConvertAll(r => r.Text));
    }

    [Fact]
    public void CmdListNamesPublicCommandsAndAnAliasRunsItsTarget()
    {
        LoadCommands(false);

        string list = Run("cmdlist");
        Assert.StartsWith("Available commands:", list);
        Assert.Contains("\nkillme ", list);
        // The alias killself is absent from the listing, yet its lookup still returns the CKillMe
        // processor.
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
        // Restores the default so later tests load without developer commands.
        LoadCommands(false);
    }

    [Fact]
    public void SlashCommandTypedInChatShowsItsReplyAndIsKeptInHistory()
    {
        LoadCommands(false);
        GameObject[] shown;
        var chat = OpenChat(out shown);
        var console = YGUIConsole.Instance;
        try
        {
            // The padding and leading slash are accepted, and the history key stores the line
            // exactly as typed, spaces included.
            chat.ProcessConsoleInput("  /cmdlist ");

            Assert.StartsWith("Available commands:", chat.GetChatEntries().Last().text);
            Assert.Contains("killme", console.ConsoleHistoryText);
            Assert.Equal("  /cmdlist ", PlayerPrefs.GetString("CHAT_HISTORY_0", string.Empty));

            chat.ProcessConsoleInput("/NoSuch 1 2");
            // The warning shows the command name lowercased ('nosuch' for "NoSuch"), and its
            // arguments are ignored.
            Assert.Equal("Unrecognized command 'nosuch'. /cmdlist prints available commands", chat.GetChatEntries().Last().text);
            Assert.Equal(CChat.ChatEntry.Type.SystemWarning, chat.GetChatEntries().Last().type);
        }
        finally
        {
            CloseChat(shown);
        }
    }

    // The chat as the HUD shows it: the chat object, the console that prints it and the canvas it sits on.
    internal static CChat OpenChat(out GameObject[] objects)
    {
        var hud = new GameObject("HUD");
        hud.SetActive(false);
        YGUICanvas.Instance = hud.AddComponent<YGUICanvas>();
        var consoleObject = new GameObject("Console");
        consoleObject.SetActive(false);
        var console = consoleObject.AddComponent<YGUIConsole>();
        console.m_BcgImage = consoleObject.AddComponent<Image>();
        console.m_ConsoleHistoryText = consoleObject.AddComponent<Text>();
        YGUIConsole.Instance = console;
        var chat = new GameObject("Chat").AddComponent<CChat>();
        CChat.Instance = chat;
        // The order is chat, console, then canvas; CloseChat destroys the objects in this order.
        objects = new[] { chat.gameObject, consoleObject, hud };
        return chat;
    }

    internal static void CloseChat(GameObject[] objects)
    {
        // The singletons are cleared before the objects are destroyed, so later code finds null
        // instead of a destroyed component.
        CChat.Instance = null;
        YGUIConsole.Instance = null;
        YGUICanvas.Instance = null;
        foreach (var go in objects)
            Object.DestroyImmediate(go);
    }
}
