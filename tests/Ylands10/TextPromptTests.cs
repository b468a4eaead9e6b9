using System;
using System.Collections.Generic;
using System.Reflection;
using ylands;
using ylands.mp;
using ylands.persistence;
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
}
