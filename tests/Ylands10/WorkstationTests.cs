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
    // A player starts a rope on a loom: the master takes the three stones into the loom, and once the recipe's time
    // has passed in the world's simulation the rope waits in the loom's stash.
    [Fact]
    public void JobStartedOnTheLoomTakesTheStonesAndLeavesTheRopeInItsStashWhenDone()
    {
        string definitions = ControlCommandTests.LoadDefinitions(
            "Workstations/_LOOM.xml", "<object type=\"ylands.Workstation\"><ID>1</ID><Name>LOOM</Name></object>",
            "InteractiveContexts/_LOOM.xml", ControlCommandTests.EntityDefinition("EntityPrototype", 150, "LOOM",
                "<entry><object type=\"ylands.WorkstationFacet\"><WorkstationDefinition>1</WorkstationDefinition><CraftingTimeMultiplier>1</CraftingTimeMultiplier></object></entry>"),
            "InteractiveContexts/_STONE.xml", ControlCommandTests.ItemDefinition(102, "STONE", "<MaxStackCount>10</MaxStackCount>"),
            "InteractiveContexts/_ROPE.xml", ControlCommandTests.ItemDefinition(103, "ROPE", "<MaxStackCount>5</MaxStackCount>"),
            "InteractiveContexts/_PLAYER.xml", ControlCommandTests.EntityDefinition("PlayerPrototype", 3, "PLAYER"),
            "Recipes/_ROPE.xml", "<object type=\"ylands.Recipe\"><ID>1</ID><ItemProduct><Item>103</Item><Count>1</Count></ItemProduct>" +
                "<Duration>10</Duration><LearnIfAllIngredientsWereEncountered>false</LearnIfAllIngredientsWereEncountered>" +
                "<Workstations><entries size=\"1\"><entry><Workstation>1</Workstation><Upgrades><entries size=\"0\"></entries></Upgrades></entry></entries></Workstations>" +
                "<Ingredients><entries size=\"1\"><entry><Type>ITEM_PROTOTYPE</Type><Item>102</Item><Count>3</Count></entry></entries></Ingredients></object>");
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            var player = Player.Create(Vector3.zero, Quaternion.identity, new CharacterBodyDescriptor(), "Tester", default(Suid));
            player.AddToWorld(world, null);
            var connection = BlueprintTests.ServeOneClient(player);
            var stone = g.DB.GetItem(new AssetID(102));
            player.AddItem(stone, 3, InventoryChangeCause.CRAFT, true);
            var loomPrototype = g.DB.GetEntity(new AssetID(150));
            var loom = Entity.Create(loomPrototype, Vector3.one, Quaternion.identity, loomPrototype.WorldPrefabs[0]);
            loom.AddToWorld(world, null);
            var workstation = loom.GetModule<WorkstationModule>();
            world._workstationSimulation.StartSimulation();

            CmdWorkstationStartJob.Fire(workstation, g.DB.GetRecipe(new AssetID(1)));
            var current = typeof(PlayerController).GetField("_currentLocalCommand", BindingFlags.Static | BindingFlags.NonPublic);
            var command = (IControlCommand)current.GetValue(null);
            current.SetValue(null, null);
            command.IssuingConnection = connection;
            command.ExecuteMaster(player);

            Assert.Equal(0, player.Inventory.CountStacks(stone));
            Assert.Single(workstation.PendingJobs);
            // Each frame WorldSimulation.Simulate steps the workstations.
            world.RealTimeSeconds += 11f;
            world._workstationSimulation.Simulate();

            Assert.Empty(workstation.PendingJobs);
            Assert.Equal(g.DB.GetItem(new AssetID(103)), Assert.Single(workstation.Stash).Prototype);
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
