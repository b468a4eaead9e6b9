/*
 * Tests console commands, either run straight through their processor or typed as lines into the
 * chat of a hosted game that Session builds. Session turns dev commands on, reloads the command
 * table, creates a game state with two players, makes Ann the local player, opens the chat, starts
 * single play and gives the master a local connection for Ann. Dispose undoes all of this and
 * reloads the commands again. The tests share static game state (g.GameState, g.LocalState, the
 * configuration and the command table), so each one leaves that state cleared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using ylands;
using ylands.mp;
using ylands.persistence;
using Xunit;

/// <summary>
/// xUnit runs the tests of one collection one at a time, which the shared static game state needs.
/// </summary>
[Collection("Engine")]
public class ConsoleCommandTests
{
    /// <summary>
    /// Runs once before this class's first test; the "N" Guid format gives a unique folder name
    /// without hyphens, so configuration and save files go to a fresh temporary folder.
    /// </summary>
    static ConsoleCommandTests()
    {
        // The game's configuration is read when the commands are loaded, as at start.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "cc-test-" + Guid.NewGuid().ToString("N"));
        typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
    }

    [Fact]
    public void ModerationCommandsAreFoundAndListed()
    {
        // cmdlist takes no argument and puts the whole listing in its first response.
        var context = new ConsoleCommand.ExecutionContext { Input = string.Empty };

        ConsoleCommandProcessor.GetCommandProcessor("cmdlist").Process(context);

        string list = context.Responses[0].Text;
        foreach (string command in new[] { "ban", "kick", "promote", "demote", "maxplayers", "password" })
        {
            // The leading newline and trailing space make each name match only as a whole name at
            // the start of a line, not as the start of a longer name.
            Assert.Contains("\n" + command + " ", list);
        }
    }

    [Fact]
    public void MasterPromotesOnlyPlayersInTheGame()
    {
        // A fresh state has no players, so every name lookup fails; the finally resets it so later
        // tests don't inherit it.
        g.GameState = new GameState();
        try
        {
            var context = new ConsoleCommand.ExecutionContext { Input = "Nobody" };

            ConsoleCommandProcessor.GetCommandProcessor("promote").Process(context);

            Assert.Equal("Player Nobody does not exist.", context.Responses[0].Text);
        }
        finally
        {
            g.GameState = null;
        }
    }

    // Runs the body with the definitions that ship with the game loaded.
    internal static void WithShippedDefinitions(Action body)
    {
        string resources = DefinitionsTests.ShippedResources();
        // The finally removes the folder even when the body throws.
        Resources.Folders.Add(resources);
        try
        {
            DataSource.Reload();
            body();
        }
        finally
        {
            Resources.Folders.Remove(resources);
        }
    }

    // A hosted game in play: the master's network with its local connection, the local player Ann, a second
    // player Bob, the chat the lines are typed in and the Documents folder (the test run's own home).
    internal sealed class Session : IDisposable
    {
        public readonly CChat Chat;
        public readonly Player Ann, Bob;
        readonly GameObject[] _shown;

        public Session()
        {
            // Creating the nested Session does not run the outer class's static constructor, so
            // the configuration is initialized here if its variable table is still null.
            if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
                typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            // This is set before the reload so the command table is rebuilt with dev commands on;
            // Dispose turns them off and reloads again.
            GameConfig.FindOrCreateVariable("AllowDevCommands", false, ConfigVariableFlags.ConsoleEditable).Value = true;
            ReloadCommands();
            // A play begins with its local hooks cleared, as the game's start does (StartUp).
            LocalCallbacks.OnBeginPlay();
            g.GameState = new GameState();
            // AddPlayer numbers uids by player count, so Ann gets uid 1 and Bob gets uid 2, as the
            // /dumpplayers test expects.
            Ann = AddPlayer("Ann");
            Bob = AddPlayer("Bob");
            g.LocalState = new ClientGameState(g.GameState, new Queue<WorldUpdate>(), new Queue<ArraySegment<byte>>(), new Queue<ServerToClientMessage>());
            g.LocalState.ChangeLocalPlayer(Ann);
            // The save root has to exist before /promote writes admins.txt there; Dispose deletes
            // it with its contents.
            Directory.CreateDirectory(YSaveManager.RootSaveFolder);
            // The shown objects are kept so Dispose can pass them to CloseChat.
            Chat = ChatCommandTests.OpenChat(out _shown);
            CommonLogic.StartSinglePlayer();
            // Commands arriving on this connection run on the master for Ann.
            Server.Instance.CreateLocalConnection(Ann.SelrovelID, new Queue<WorldUpdate>()).Player = Ann;
        }

        static Player AddPlayer(string name)
        {
            var player = (Player)Entity.Create(new PlayerPrototype(), Vector3.zero, Quaternion.identity, default(PrefabReference), name: name,
                uid: new Yuid((uint)g.GameState.World._players.Count + 1));
            // This id appears in admins.txt, for example "Bob (id-Bob)".
            player.SelrovelID = "id-" + name;
            g.GameState.World._addPlayer(player);
            return player;
        }

        static void ReloadCommands()
        {
            // Clearing the cached command map makes LoadProcessors build it afresh under the
            // current configuration.
            typeof(ConsoleCommandProcessor).GetField("_command2Processor", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            ConsoleCommandProcessor.LoadProcessors();
        }

        // Types the line in the chat and returns what the chat shows for it.
        public string Type(string line)
        {
            // The entries are cleared first so the result holds only this line's output; with no
            // entries the join gives an empty string.
            Chat.GetChatEntries().Clear();
            Chat.ProcessConsoleInput(line);
            return string.Join("\n", Chat.GetChatEntries().Select(e => e.text));
        }

        public void Dispose()
        {
            // This drops any client mode that a test switched to.
            CGameModeManager.SetMode(null);
            // The test stops the networking directly: no frame follows to end a stop begun through CommonLogic.Shutdown
            // (which would stay pending); the next start finishes this one.
            BoltLauncher.Shutdown();
            ChatCommandTests.CloseChat(_shown);
            g.LocalState = null;
            g.GameState = null;
            // Directory.Delete throws on a missing folder, hence the check.
            if (Directory.Exists(YSaveManager.RootSaveFolder))
                Directory.Delete(YSaveManager.RootSaveFolder, true);
            GameConfig.FindOrCreateVariable("AllowDevCommands", false, ConfigVariableFlags.ConsoleEditable).Value = false;
            ReloadCommands();
        }
    }

    [Fact]
    public void PromoteAndDemoteKeepTheAdminsList()
    {
        using (var session = new Session())
        {
            string admins = YSaveManager.RootSaveFolder + "/admins.txt";

            // Name matching ignores case: "bob" here and "BOB" below both reach Bob.
            Assert.Equal("Player Bob has been promoted to admin.", session.Type("/promote bob"));
            session.Type("/promote Ann");
            Assert.Equal(100f, PlayerPrivilege.Get(session.Bob));
            // Promotions are appended in order, so Bob comes before Ann.
            Assert.Equal(new[] { "Bob (id-Bob)", "Ann (id-Ann)" }, File.ReadAllLines(admins));

            Assert.Equal("Player Bob has been demoted.", session.Type("/demote BOB"));
            Assert.Equal(0f, PlayerPrivilege.Get(session.Bob));
            // Demotion removes only Bob's line and sets his privilege back to 0.
            Assert.Equal(new[] { "Ann (id-Ann)" }, File.ReadAllLines(admins));
        }
    }

    [Fact]
    public void ServerSettingCommandsChangeTheHostedGame()
    {
        using (var session = new Session())
        {
            Assert.Equal("Max players changed to 3.", session.Type("/maxplayers 3"));
            Assert.Equal(3, g.GameState.Settings.mMaxConcurrentPlayers);
            Assert.Equal("Max players must be a positive whole number.", session.Type("/maxplayers three"));

            // /mp keeps at least two places and sets the password given after "pass".
            session.Type("/mp off pass secret count 1");
            // Although "count 1" asks for one place, the floor of two leaves 2.
            Assert.Equal(2, g.GameState.Settings.mMaxConcurrentPlayers);
            Assert.Equal("secret", g.GameState.Settings.mMpPassword);
        }
    }

    [Fact]
    public void DumpPlayersListsEachPlayerWithPrivilege()
    {
        using (var session = new Session())
        {
            // Each line ends with a newline and has two spaces after the colon; Ann shows 100
            // without having been promoted.
            Assert.Equal("Ann:  uid=1, privilege=100\nBob:  uid=2, privilege=0\n", session.Type("/dumpplayers"));
        }
    }

    // On a client a world-changing command is checked against the player's privilege, goes to the master as a
    // request, runs there for the sending connection's player and its reply is shown in the client's chat.
    [Fact]
    public void ClientWorldChangeCommandRunsOnTheMasterAsRequest()
    {
        using (var session = new Session())
        {
            // From here on this peer acts as a client, so commands go through the privilege check
            // and the request path.
            CGameModeManager.SetMode(new ClientGamePlayMode());

            // Ann's starting privilege is refused in client mode.
            Assert.Equal("I don't have the right to do that", session.Type("/dumpplayers"));

            session.Ann.SetPrivilegeAccessLevel(5f);
            // Nothing is shown locally yet, because the command has only been sent as a request.
            Assert.Equal(string.Empty, session.Type("/dumpplayers"));
            // The master must run the request before local state processes its pending messages;
            // in the other order the reply would not have arrived yet.
            Server.Instance.ProcessIncomingMessages();
            g.LocalState.ProcessPendingMessages();

            Assert.StartsWith("Ann:  uid=1, privilege=5\n", session.Chat.GetChatEntries().Last().text);
        }
    }

    [Fact]
    public void HealRestoresOwnCharacterStates()
    {
        using (var session = new Session())
        {
            // HP is set to 3 out of a maximum of 100.
            session.Ann.USetStateValue((int)UnitState.HP, new StatisticValue(3f, 100f));

            Assert.Equal("Rejuvenated", session.Type("/heal"));
            Assert.Equal(session.Ann.GetStateValue((int)UnitState.HP).Max, session.Ann.GetStateValue((int)UnitState.HP).Current);
        }
    }

    [Fact]
    public void BlockResaveSelfTestReadsBackWhatItWrote()
    {
        using (var session = new Session())
        {
            var edit = new WorldChunkTerrainData();
            edit.GetOrAllocateDelta(1).Set(77, new TerrainEngine.ByteData { Type = 5, Volume = 200 });
            // Block (1, 0, 2) gets terrain data so the self-test has something to write and read
            // back; block (9, 9, 9) is never given any and stays inactive.
            g.World.GetBlockData(new VectorI3(1, 0, 2), true)._voxelData.Set(3, edit);

            Assert.Equal("Ok", session.Type("/tsblock 1 0 2"));
            Assert.Equal("block (9, 9, 9) is not active", session.Type("/tsblock 9 9 9"));
        }
    }

    // An entity in the world is damaged by its uid and given back its full health with the others.
    [Fact]
    public void DamageAndHealthResetActOnWorldEntities()
    {
        string definitions = ControlCommandTests.LoadDefinitions();
        var dispatcher = WorldUpdateDispatcher.CurrentDispatcher;
        // The empty dispatcher stays in place for the whole session; the finally restores the
        // previous one and removes the loaded definitions.
        WorldUpdateDispatcher.CurrentDispatcher = EmptyWorldUpdateDispatcher.Instance;
        try
        {
            using (var session = new Session())
            {
                Entity helmet = Item.Create(g.DB.GetItem(new AssetID(2710)), 1).Object;
                helmet.AddToWorld(g.World, null);
                float full = helmet.HP;

                // "/dd <uid> <amount>" takes 30 off the helmet's HP.
                session.Type("/dd " + helmet.Uid.Value + " 30");
                Assert.Equal(full - 30f, helmet.HP);

                // /hptodefault brings the helmet back to the HP it had when it was created.
                session.Type("/hptodefault");
                Assert.Equal(full, helmet.HP);
            }
        }
        finally
        {
            WorldUpdateDispatcher.CurrentDispatcher = dispatcher;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }

    [Fact]
    public void FpsCapIsSetWithinItsRange()
    {
        // The cap is saved before the session and restored inside it, even when an assertion
        // fails.
        int cap = CvarGfxFpsCap.Value;
        using (var session = new Session())
        {
            try
            {
                Assert.Equal("FPS max set to 30", session.Type("/fpscap 30"));
                Assert.Equal(30, Application.targetFrameRate);
                // Only 5 to 150 is accepted; 151 gets the usage text.
                Assert.Equal("usage: /fpscap 5-150", session.Type("/fpscap 151"));
            }
            finally
            {
                CvarGfxFpsCap.Value = cap;
            }
        }
    }
}
