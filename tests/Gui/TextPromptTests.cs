using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using ylands;
using ylands.mp;
using ylands.persistence;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class TextPromptTests
{
    // The master asks the player who tamed a horse for its name: only that player's client gets the prompt, and
    // it arrives naming the horse and the query the answer goes back to.
    [Fact]
    public void HorseNamePromptReachesOnlyItsPlayerNamingTheHorse()
    {
        var tamer = new Player();
        var tamerQueue = new Queue<WorldUpdate>();
        var otherQueue = new Queue<WorldUpdate>();
        var connections = new List<ServerToClientConnection>();
        foreach (var (player, queue) in new[] { (tamer, tamerQueue), (new Player(), otherQueue) })
            connections.Add(new ServerToClientConnection(null, default(ServerToClientConnectionId), "p", null, queue, DateTime.UtcNow, null, null)
                { Player = player, ReceiveWorldUpdates = true });
        WorldUpdateDispatcher.ClearDispatchers();
        WorldUpdateDispatcher.PushCurrent(new ServerWorldUpdateDispatcher { Connections = connections });
        var query = new SetHorseNameQuery { Target = tamer, UidPayload = new Yuid(77) };
        try
        {
            // The prompts' scene start hook, as the play scene runs it.
            typeof(QueryUserInput).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            QueryUserInput.SubmitQuery(query);
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
        }

        Assert.Empty(otherQueue);
        var sent = new BinarySerializer();
        Assert.Single(tamerQueue).Write(sent);
        var received = Assert.IsType<SetHorseNameQuery>(Message.Read(new BinaryDeserializer(sent.Bytes, 0)));
        Assert.Equal(new Yuid(77), received.UidPayload);
        Assert.Equal(query._id, received._id);
    }

    // A hosted game whose host player is the prompts' target: the body gets the server, the player, the prompts the
    // player's local state receives and an entity of the world to be named.
    static void AsHost(Action<Server, Player, Queue<WorldUpdate>, Entity> body)
    {
        string definitions = DefinitionsTests.LoadWithEntity(160, "HORSE");
        var server = new GameObject("Server").AddComponent<Server>();
        server.BoltStartDone();
        var player = new Player();
        var local = new Queue<WorldUpdate>();
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            server.CreateLocalConnection("host", local).Player = player;
            WorldUpdateDispatcher.ClearDispatchers();
            WorldUpdateDispatcher.PushCurrent(new ServerWorldUpdateDispatcher { Connections = server.Connections });
            typeof(QueryUserInput).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var prototype = g.DB.GetEntity(new AssetID(160));
            var entity = Entity.Create(prototype, Vector3.one, Quaternion.identity, prototype.WorldPrefabs[0]);
            entity.AddToWorld(world, null);
            body(server, player, local, entity);
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
            g.GameState = null;
            server.BoltShutdownBegin(null);
            UnityEngine.Object.DestroyImmediate(server.gameObject);
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }

    // The prompt panel's submit button, then the server's frame takes in the players' requests.
    static void Answer(Server server, QueryUserInput.TextInputQuery prompt, string text)
    {
        typeof(QueryUserInput.TextInputQuery).GetMethod("SubmitHandler", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(prompt, new object[] { text });
        server.ProcessIncomingMessages();
    }

    // The host's player names the horse in the prompt's panel: the answer goes to the server as the player's request
    // and renames the horse; an answer to a query already answered changes nothing.
    [Fact]
    public void AnswerToTheHorseNamePromptRenamesTheHorseOnce()
    {
        AsHost((server, tamer, local, horse) =>
        {
            QueryUserInput.SubmitQuery(new SetHorseNameQuery { Target = tamer, UidPayload = horse.Uid, LocalVersion = horse.Version });
            var prompt = local.OfType<SetHorseNameQuery>().Single();

            Answer(server, prompt, "Blaze");
            Answer(server, prompt, "Dusty");

            Assert.Equal("Blaze", horse.NameTr);
        });
    }

    // A player writes on a sign post: the write action asks the player for the text, and the answer is the sign's text.
    [Fact]
    public void WritingOnASignPostAsksForTheTextAndPutsTheAnswerOnTheSign()
    {
        AsHost((server, writer, local, sign) =>
        {
            var write = new YTextInputAction();
            write.ChangeWorldState(new ActionExecution(writer, new ActionUse { Prototype = write }, new ActionTarget(sign), 0, ActionExecutionMode.Master));
            var prompt = local.OfType<QueryUserInput.TextInputQueryWithYuid>().Single();
            Assert.Equal(sign.Uid, prompt.UidPayload);

            Answer(server, prompt, "To the harbour");

            Assert.Equal("To the harbour", sign.GetSignPostText());
        });
    }
}
