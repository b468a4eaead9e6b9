using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using ylands;
using ylands.mp;
using ylands.persistence;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class SpawnChainTests
{
    // The shipped bush grows: when its small link's time is up (the world's timer sends the event), its entity turns
    // into the big link's entity in place, keeping its damage as the transition says, on the master and on each client.
    [Fact]
    public void EventMovesTheEntityAlongItsChainOnTheMasterAndTheClient()
    {
        string extra = DefinitionsTests.NewDefinitions();
        DataSource.Reload();
        var queue = BlueprintTests.ServeOneClient().WorldUpdates;
        try
        {
            var world = new WorldData(new YlandSettings());
            world._SetReplicationCounters(1);
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            var chain = g.DB.GetSC(new AssetID(2720));
            var bush = EntityUtility.CreateScLink(new SpawnChainBehaviorModule { Link = chain.Root }, Vector3.one, Quaternion.identity);
            bush.AddToWorld(world, null);
            bush._SetProperty((int)EntityProperties.HP, 4);
            queue.Clear();
            // The client holds the same bush.
            var clientWorld = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), clientWorld);
            EntityUtility.CreateScLink(new SpawnChainBehaviorModule { Link = chain.Root }, Vector3.one, Quaternion.identity, bush.Uid).AddToWorld(clientWorld, null);
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);

            Assert.True(bush.HandleEvent("_int.timed_out", null));
            BlueprintTests.SendToClient(queue, clientWorld);

            Assert.Equal(new AssetID(2722), world.GetEntity(bush.Uid).Prototype.ID);
            Assert.Equal(4, world.GetEntity(bush.Uid).HP); // the transition keeps the damage taken
            Assert.Equal(new AssetID(2722), clientWorld.GetEntity(bush.Uid).Prototype.ID);
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(extra);
        }
    }

    // In the hosted game (HostedGameTests), the player holding three of the shipped bush seeds (/additem) clicks the ground
    // ahead: a small bush grows there and two seeds are left.
    internal static void Seeds()
    {
        Player player = g.Player;
        float pitch = Game.Tests.Gui.GuiPanelTests.Look(30); // at the ground ahead of the player
        try
        {
            WorkstationTests.Take(2723, 3);
            WorkstationTests.Click(KeyCode.Mouse0, 3);
            WorkstationTests.Until(() => Bushes().Count == 1);
            Assert.Equal(2, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(2723))));
        }
        finally
        {
            Game.Tests.Gui.GuiPanelTests.Look(pitch);
            Bushes().ForEach(bush => bush.Destroy());
        }
    }

    static List<Entity> Bushes()
    {
        return g.World._entities.Values.Where(e => e.Prototype.ID == new AssetID(2721)).ToList();
    }

    [Fact]
    public void PlantingOneOfThreeSeedsGrowsASmallBushAndLeavesTwo() { HostedGameTests.Check("seeds"); }
}
