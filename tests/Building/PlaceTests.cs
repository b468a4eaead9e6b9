using System;
using System.Linq;
using System.Reflection;
using UdpKit;
using UnityEngine;
using ylands.mp;
using ylands.persistence;
using ylands;
using Xunit;

[Collection("Engine")]
public class PlaceTests
{
    // A player puts one fibre of a stack on the ground: the command carries the spot, the turn and the mode to the
    // master, which places the fibre there, the rest of the stack staying in hand, and answers naming it.
    [Fact]
    public void PlaceCommandPutsOneOfTheStackOnTheAnchorWhereThePlayerPointed()
    {
        ControlCommandTests.InPlay(player =>
        {
            g.LocalState.ChangeLocalPlayer(player);
            var stack = player.AddItem(g.DB.GetItem(new AssetID(2701)), 3, InventoryChangeCause.CRAFT, true);

            CmdPlace.Fire(PlacingMode.Grid, stack, 1, new Vector3(10, 0, 1), Quaternion.Euler(0, 90, 0), null);
            // The player's controller numbers the command and keeps it until the answer comes; the network writes it
            // as bytes that the master reads back and executes for the player.
            var current = typeof(PlayerController).GetField("_currentLocalCommand", BindingFlags.Static | BindingFlags.NonPublic);
            var command = (IControlCommand)current.GetValue(null);
            current.SetValue(null, null);
            command.Id = new ControlCommandId(g.LocalState.OpenCommandStream(), 0);
            g.LocalState.EnqueueSequencedCommand(command);
            var connection = BlueprintTests.ServeOneClient(player);
            var packet = new UdpPacket();
            command.Write(packet);
            packet.Position = 0;
            var received = new CmdPlace();
            received.Read(packet);
            received.IssuingConnection = connection;
            received.ExecuteMaster(player);
            // The player's client takes in the master's answer.
            var batch = new BinarySerializer();
            foreach (var wu in connection.WorldUpdates) wu.Write(batch);
            int position = 0;
            ClientGameState.ProcessRemoteWorldUpdateBatch(g.LocalState, new ArraySegment<byte>(batch.Bytes), ref position);

            Assert.Equal(2, stack.Count);
            var placed = player.World._entities.Values.Single(e => e.Storage == null && e.GetModule<Item>() != null);
            Assert.Equal(stack.Prototype, placed.GetModule<Item>().Prototype);
            Assert.Equal(1, placed.GetModule<Item>().Count);
            Assert.Equal(new Vector3(10, 0, 1), placed.Position, new Vector3Comparer());
            Assert.Equal(90f, placed.Orientation.eulerAngles.y, 3);
            Assert.NotEqual((EntityFlags)0, placed.Flags & EntityFlags.InGrid);
            // The answer names the placed fibre, which the player can take back.
            Assert.Equal(placed.Uid, player._takeback.EntityUid);
        });
    }

    class Vector3Comparer : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        public bool Equals(Vector3 a, Vector3 b) { return Vector3.Distance(a, b) < 1e-4f; }
        public int GetHashCode(Vector3 v) { return 0; }
    }
}
