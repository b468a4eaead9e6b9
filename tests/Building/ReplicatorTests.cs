/*
 * Defines a replicator item (180) and adds it to a new world, along with two named blueprints kept
 * in slots 0 and 3. Firing the change-active-slot command for slot 3 leaves it in
 * PlayerController's private static _currentLocalCommand. From there it is written to a UdpPacket
 * and read back into a new command. That copy executes on the master for the player served by
 * BlueprintTests.ServeOneClient, after which the replicator's active slot and blueprint match slot
 * 3.
 */
using System.Reflection;
using UdpKit;
using UnityEngine;
using ylands;
using ylands.mp;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class ReplicatorTests
{
    // A player turns a replicator to another slot: the command reaches the master as bytes, and the replicator's
    // active blueprint there becomes the one kept in that slot.
    [Fact]
    public void ChosenSlotMakesItsBlueprintTheReplicatorsActiveOneOnTheMaster()
    {
        string definitions = ChargeItemTests.Define(
            (180, "REPLICATOR", new[] { ChargeItemTests.Item, "<entry><object type=\"ylands.YReplicator+Prototype\"></object></entry>" }));
        var player = new Player();
        BlueprintTests.ServeOneClient(player);
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            var replicatorItem = Item.Create(g.DB.GetItem(new AssetID(180)), 1);
            replicatorItem.Object.AddToWorld(world, null);
            var replicator = replicatorItem.Entity.GetModule<YReplicator>();
            var hut = new StructureBlueprint { Name = "Hut" };
            var tower = new StructureBlueprint { Name = "Tower" };
            // The slots below are set by each blueprint's Uid, taken after the blueprint is added
            // to the world.
            hut.AddToWorld(world);
            tower.AddToWorld(world);
            replicator.SetBlueprintSlot(hut.Uid, 0);
            replicator.SetBlueprintSlot(tower.Uid, 3);

            YReplicator.CmdChangeActiveSlot.Fire(3, replicatorItem.Uid);
            var current = typeof(PlayerController).GetField("_currentLocalCommand", BindingFlags.Static | BindingFlags.NonPublic);
            var packet = new UdpPacket();
            ((IControlCommand)current.GetValue(null)).Write(packet);
            // The static field is cleared once the command is written, so no pending command stays
            // behind in it.
            current.SetValue(null, null);
            // Rewinding to 0 lets Read start at the first byte that Write put in.
            packet.Position = 0;
            var received = new YReplicator.CmdChangeActiveSlot();
            received.Read(packet);
            received.ExecuteMaster(player);

            Assert.Equal(3, replicator.ActiveSlot);
            Assert.Same(tower, replicator.ActiveBlueprint);
        }
        finally
        {
            // The dispatchers set up by ServeOneClient, the game state and the definitions are all
            // reset, whether the test passes or fails.
            WorldUpdateDispatcher.ClearDispatchers();
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
