using System.Reflection;
using UnityEngine;
using ylands;
using ylands.mp;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class WorkstationUpgradeTests
{
    // A recipe that needs a saw on the bench: the player installs one of two saws (the master takes one from the
    // inventory into the bench), after which the bench serves the recipe; the bench takes no second saw.
    [Fact]
    public void InstalledUpgradeLetsTheBenchServeTheRecipeUpToItsCount()
    {
        string definitions = ControlCommandTests.LoadDefinitions(
            "Workstations/_SAWBENCH.xml", "<object type=\"ylands.Workstation\"><ID>9820</ID><Name>SAWBENCH</Name><Upgrades><entries size=\"1\"><entry>" +
                "<UpgradeItem>9822</UpgradeItem><PrerequisiteUpgrades><entries size=\"0\"></entries></PrerequisiteUpgrades><TransitionOffset><entries size=\"0\"></entries></TransitionOffset>" +
                "<RotationEulerAngles><entries size=\"0\"></entries></RotationEulerAngles><MaxUpgradeCount>1</MaxUpgradeCount></entry></entries></Upgrades>" +
                "<Mutexes><entries size=\"0\"></entries></Mutexes></object>",
            "InteractiveContexts/_SAWBENCH.xml", ControlCommandTests.EntityDefinition("EntityPrototype", 9821, "SAWBENCH",
                "<entry><object type=\"ylands.WorkstationFacet\"><WorkstationDefinition>9820</WorkstationDefinition><CraftingTimeMultiplier>1</CraftingTimeMultiplier></object></entry>"),
            "InteractiveContexts/_SAW.xml", ControlCommandTests.ItemDefinition(9822, "SAW", "<MaxStackCount>5</MaxStackCount>"),
            "Recipes/_PLANK.xml", "<object type=\"ylands.Recipe\"><ID>9823</ID><ItemProduct><Item>9822</Item><Count>1</Count></ItemProduct>" +
                "<LearnIfAllIngredientsWereEncountered>false</LearnIfAllIngredientsWereEncountered>" +
                "<Workstations><entries size=\"1\"><entry><Workstation>9820</Workstation><Upgrades><entries size=\"1\"><entry>9822</entry></entries></Upgrades></entry></entries></Workstations>" +
                "<Ingredients><entries size=\"0\"></entries></Ingredients></object>");
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            var player = Player.Create(Vector3.zero, Quaternion.identity, new CharacterBodyDescriptor(), "Tester", default(Suid));
            player.AddToWorld(world, null);
            var connection = BlueprintTests.ServeOneClient(player);
            var saw = g.DB.GetItem(new AssetID(9822));
            var saws = player.AddItem(saw, 2, InventoryChangeCause.CRAFT, true);
            var benchPrototype = g.DB.GetEntity(new AssetID(9821));
            var bench = Entity.Create(benchPrototype, Vector3.one, Quaternion.identity, benchPrototype.WorldPrefabs[0]);
            bench.AddToWorld(world, null);
            var workstation = bench.GetModule<WorkstationModule>();
            var recipe = g.DB.GetRecipe(new AssetID(9823));
            Assert.False(WorkstationModule.SatisfiesRecipe(workstation, recipe));

            // Twice, as the workstation panel's upgrade slot fires it and the master executes it for the player.
            var fireAdd = typeof(g).Assembly.GetType("ylands.CmdWorkstationUpgradeMod").GetMethod("FireAdd");
            var current = typeof(PlayerController).GetField("_currentLocalCommand", BindingFlags.Static | BindingFlags.NonPublic);
            for (int i = 0; i < 2; i++)
            {
                fireAdd.Invoke(null, new object[] { workstation, saws });
                var command = (IControlCommand)current.GetValue(null);
                current.SetValue(null, null);
                command.IssuingConnection = connection;
                command.ExecuteMaster(player);
            }

            Assert.True(WorkstationModule.SatisfiesRecipe(workstation, recipe));
            Assert.Equal(saw, Assert.Single(workstation.Upgrades).Item.Prototype);
            Assert.Equal(1, saws.Count);
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
