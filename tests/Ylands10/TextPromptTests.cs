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

    // The host's player names the horse in the prompt's panel: the answer goes to the server as the player's request
    // and renames the horse; an answer to a query already answered changes nothing.
    [Fact]
    public void AnswerToTheHorseNamePromptRenamesTheHorseOnce()
    {
        string definitions = DefinitionsTests.LoadWithEntity(160, "HORSE");
        var server = new GameObject("Server").AddComponent<Server>();
        server.BoltStartDone();
        var tamer = new Player();
        var local = new Queue<WorldUpdate>();
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            server.CreateLocalConnection("tamer", local).Player = tamer;
            WorldUpdateDispatcher.ClearDispatchers();
            WorldUpdateDispatcher.PushCurrent(new ServerWorldUpdateDispatcher { Connections = server.Connections });
            typeof(QueryUserInput).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var prototype = g.DB.GetEntity(new AssetID(160));
            var horse = Entity.Create(prototype, Vector3.one, Quaternion.identity, prototype.WorldPrefabs[0]);
            horse.AddToWorld(world, null);
            QueryUserInput.SubmitQuery(new SetHorseNameQuery { Target = tamer, UidPayload = horse.Uid, LocalVersion = horse.Version });
            var prompt = local.OfType<SetHorseNameQuery>().Single();
            var submit = typeof(QueryUserInput.TextInputQuery).GetMethod("SubmitHandler", BindingFlags.NonPublic | BindingFlags.Instance);

            // The panel's submit button, then the server's frame takes in the players' requests.
            submit.Invoke(prompt, new object[] { "Blaze" });
            server.ProcessIncomingMessages();
            submit.Invoke(prompt, new object[] { "Dusty" });
            server.ProcessIncomingMessages();

            Assert.Equal("Blaze", horse.NameTr);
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
}
