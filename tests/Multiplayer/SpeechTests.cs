/*
 * Sends one chat line from the local player through the master's dispatch and back into a
 * listener's client. Two more players, one each side of earshot, get server connections that are
 * pushed as the current dispatcher. The typed line is sent to the master, and only the nearer
 * connection should queue a speech update. That update is written as a batch and handed to the
 * client's batch reader, which adds the chat entry checked at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using ylands;
using ylands.mp;
using ylands.persistence;

[Collection("Engine")]
public class SpeechTests
{
    // Plain text typed in the chat is said aloud: the master broadcasts it to the players within earshot (25 m) and a
    // listener's client shows it in its chat under the speaker's name.
    [Fact]
    public void PlainChatLineReachesThePlayersInEarshotAndShowsInTheirChat()
    {
        ControlCommandTests.InPlay(player =>
        {
            // Set before the chat opens and the line is typed; the origin checked at the end is
            // this player's name.
            g.LocalState.ChangeLocalPlayer(player);
            // Each listener is a second player in the same world with a connection that owns it;
            // ReceiveWorldUpdates is set so the dispatcher queues updates for it.
            Func<Vector3, ServerToClientConnection> listener = position =>
            {
                var other = Player.Create(position, Quaternion.identity, new CharacterBodyDescriptor(), "Listener", default(Suid));
                other.AddToWorld(player.World, null);
                return new ServerToClientConnection(null, default(ServerToClientConnectionId), "p", null, new Queue<WorldUpdate>(), DateTime.UtcNow, null, null)
                    { Player = other, ReceiveWorldUpdates = true };
            };
            // 20 and 30 along x sit on either side of the 25 m earshot, so only this one should
            // hear.
            var near = listener(new Vector3(20, 0, 0));
            var far = listener(new Vector3(30, 0, 0));
            WorldUpdateDispatcher.PushCurrent(new ServerWorldUpdateDispatcher { Connections = new List<ServerToClientConnection> { near, far } });
            GameObject[] shown;
            var chat = ChatCommandTests.OpenChat(out shown);
            ((IOrderlyInitialized)chat).OIAwake();
            try
            {
                chat.ProcessConsoleInput("Hello there");
                ControlCommandTests.SendToMaster(player);

                Func<WorldUpdate, bool> speech = update => update.GetType().Name == "WuSpeechBroadcast";
                Assert.DoesNotContain(far.WorldUpdates, update => speech(update));
                // The listener's client reads the batch the server sends it.
                var batch = new BinarySerializer();
                // Only the speech updates from the near queue go into the batch, in queue order.
                foreach (var update in near.WorldUpdates.Where(speech)) update.Write(batch);
                // Passed by ref: the batch reader starts at 0 and moves it past what it reads.
                int position = 0;
                ClientGameState.ProcessRemoteWorldUpdateBatch(g.LocalState, new ArraySegment<byte>(batch.Bytes), ref position);

                var line = chat.GetChatEntries().Last();
                Assert.Equal("Hello there", line.text);
                Assert.Equal("Tester", line.origin);
            }
            finally
            {
                ((IOrderlyInitialized)chat).OIDestroy();
                ChatCommandTests.CloseChat(shown);
                // Keeps subscriptions made here from reaching later tests in the shared engine
                // collection.
                WorldUpdateSubscription.ClearAllSubscribers();
            }
        });
    }
}
