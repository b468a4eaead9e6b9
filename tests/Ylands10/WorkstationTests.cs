using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using ylands;
using ylands.mp;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class WorkstationTests
{
    // A player starts cloth on the shipped loom: the master takes the three fibres into the loom, and once the recipe's
    // time has passed in the world's simulation the cloth waits in the loom's stash.
    [Fact]
    public void JobStartedOnTheLoomTakesTheFibresAndLeavesTheClothInItsStashWhenDone()
    {
        string definitions = ControlCommandTests.LoadDefinitions();
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            var player = Player.Create(Vector3.zero, Quaternion.identity, new CharacterBodyDescriptor(), "Tester", default(Suid));
            player.AddToWorld(world, null);
            var connection = BlueprintTests.ServeOneClient(player);
            var fibre = g.DB.GetItem(new AssetID(2701));
            player.AddItem(fibre, 3, InventoryChangeCause.CRAFT, true);
            var loomPrototype = g.DB.GetEntity(new AssetID(2704));
            var loom = Entity.Create(loomPrototype, Vector3.one, Quaternion.identity, loomPrototype.WorldPrefabs[0]);
            loom.AddToWorld(world, null);
            var workstation = loom.GetModule<WorkstationModule>();
            world._workstationSimulation.StartSimulation();

            CmdWorkstationStartJob.Fire(workstation, g.DB.GetRecipe(new AssetID(2706)));
            var current = typeof(PlayerController).GetField("_currentLocalCommand", BindingFlags.Static | BindingFlags.NonPublic);
            var command = (IControlCommand)current.GetValue(null);
            current.SetValue(null, null);
            command.IssuingConnection = connection;
            command.ExecuteMaster(player);

            Assert.Equal(0, player.Inventory.CountStacks(fibre));
            Assert.Single(workstation.PendingJobs);
            // Each frame WorldSimulation.Simulate steps the workstations.
            world.RealTimeSeconds += 11f;
            world._workstationSimulation.Simulate();

            Assert.Empty(workstation.PendingJobs);
            Assert.Equal(g.DB.GetItem(new AssetID(2702)), Assert.Single(workstation.Stash).Prototype);
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
