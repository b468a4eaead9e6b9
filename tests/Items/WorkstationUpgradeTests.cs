/*
 * Drives workstation upgrades from the master side. Each test loads definitions, builds a world
 * with a player served as one client and creates a workstation entity. It then fires upgrade
 * commands by reflection and executes each one on the master as if the served client had sent it.
 * The first test follows a shuttle onto the shipped loom and back out through the update a client
 * reads. The second checks that a mutex group only blocks the upgrades it names.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using ylands;
using ylands.mp;
using ylands.persistence;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class WorkstationUpgradeTests
{
    // The sail needs a shuttle on the shipped loom: the player installs one of two shuttles (the master takes one from
    // the inventory into the loom), after which the loom serves the recipe; the loom takes no second shuttle.
    [Fact]
    public void InstalledUpgradeLetsTheLoomServeTheRecipeUpToItsCount()
    {
        string definitions = ControlCommandTests.LoadDefinitions();
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            var player = Player.Create(Vector3.zero, Quaternion.identity, new CharacterBodyDescriptor(), "Tester", default(Suid));
            player.AddToWorld(world, null);
            // From here on, updates the master dispatches land in this connection's queue.
            var connection = BlueprintTests.ServeOneClient(player);
            var shuttle = g.DB.GetItem(new AssetID(2703));
            // One stack of two shuttles, and the same stack is passed to both upgrade commands
            // below.
            var shuttles = player.AddItem(shuttle, 2, InventoryChangeCause.CRAFT, true);
            var loomPrototype = g.DB.GetEntity(new AssetID(2704));
            var loom = Entity.Create(loomPrototype, Vector3.one, Quaternion.identity, loomPrototype.WorldPrefabs[0]);
            loom.AddToWorld(world, null);
            var workstation = loom.GetModule<WorkstationModule>();
            var recipe = g.DB.GetRecipe(new AssetID(2707));
            Assert.False(WorkstationModule.SatisfiesRecipe(workstation, recipe));

            // Twice, as the workstation panel's upgrade slot fires it and the master executes it for the player.
            var fireAdd = typeof(g).Assembly.GetType("ylands.CmdWorkstationUpgradeMod").GetMethod("FireAdd");
            // The command built by each FireAdd call is read from this private static field of
            // PlayerController.
            var current = typeof(PlayerController).GetField("_currentLocalCommand", BindingFlags.Static | BindingFlags.NonPublic);
            for (int i = 0; i < 2; i++)
            {
                fireAdd.Invoke(null, new object[] { workstation, shuttles });
                var command = (IControlCommand)current.GetValue(null);
                // Cleared so that the next pass reads the command of its own FireAdd call, not
                // this one.
                current.SetValue(null, null);
                // Marks the command as coming from the served client before the master runs it.
                command.IssuingConnection = connection;
                command.ExecuteMaster(player);
            }

            Assert.True(WorkstationModule.SatisfiesRecipe(workstation, recipe));
            // Exactly one upgrade, the shuttle, and one shuttle left in the stack, so the second
            // command installed nothing.
            Assert.Equal(shuttle, Assert.Single(workstation.Upgrades).Item.Prototype);
            Assert.Equal(1, shuttles.Count);

            // A client reading the master's update that takes the shuttle out tells the workstation panel (its
            // listener) once the shuttle is out.
            var update = typeof(g).Assembly.GetType("ylands.WuWorkstationUpgradeMod");
            // -1 marks that the listener never ran; 0 afterwards means it ran and already saw the
            // upgrade list empty.
            int seen = -1;
            Action<WorldUpdate> onUpdate = wu => seen = workstation.Upgrades.Count;
            // The lambda takes a WorldUpdate, so by parameter contravariance its method can back
            // an Action of the narrower update type that Subscribe expects. The closure is kept as
            // the target.
            var listener = Delegate.CreateDelegate(typeof(Action<>).MakeGenericType(update), onUpdate.Target, onUpdate.Method);
            typeof(WorldUpdateSubscription).GetMethod("Subscribe").MakeGenericMethod(update).Invoke(null, new object[] { listener });
            try
            {
                // Emptied so that the one update dequeued below is the removal's.
                connection.WorldUpdates.Clear();
                update.GetMethod("FireRemove").Invoke(null, new object[] { workstation, workstation.Upgrades[0].Item });
                var bytes = new BinarySerializer();
                // Written to bytes and read back as a fresh message, as a client would receive it,
                // then applied to the local state, where the subscribed listener sees it.
                connection.WorldUpdates.Dequeue().Write(bytes);
                ((WorldUpdate)Message.Read(new BinaryDeserializer(bytes.Bytes, 0))).UpdateClientState(g.LocalState);
            }
            finally { typeof(WorldUpdateSubscription).GetMethod("Unsubscribe").MakeGenericMethod(update).Invoke(null, new object[] { listener }); }
            Assert.Equal(0, seen);
        }
        finally
        {
            // Undoes ServeOneClient's dispatcher and drops the game state so that later tests
            // start without them.
            WorldUpdateDispatcher.ClearDispatchers();
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }

    // A bench whose shuttle and fibre exclude each other, one of the two at most, also takes a cloth:
    // with the shuttle installed, the cloth, which the exclusive pair does not name, goes in; the fibre stays out.
    [Fact]
    public void AnUpgradeThatNoFullExclusiveSetNamesIsInstalled()
    {
        // Three upgrade entries, for 2703, 2701 and 2702, each allowing one item and having no
        // prerequisites.
        string upgrades = "";
        foreach (int id in new[] { 2703, 2701, 2702 })
            upgrades += "<entry><UpgradeItem>" + id + "</UpgradeItem><PrerequisiteUpgrades><entries size=\"0\"></entries></PrerequisiteUpgrades><TransitionOffset><entries size=\"0\"></entries></TransitionOffset><RotationEulerAngles><entries size=\"0\"></entries></RotationEulerAngles><MaxUpgradeCount>1</MaxUpgradeCount></entry>";
        // Loads the bench's workstation 2796, whose one mutex lets at most one of 2703 and 2701
        // in, and entity 2795, whose workstation facet points to it.
        string definitions = ControlCommandTests.LoadDefinitions(
            "Workstations/_WorkstationUpgradeTestsBench.xml", "<object type=\"ylands.Workstation\"><ID>2796</ID><Name>BENCH</Name><Upgrades><entries size=\"3\">" + upgrades +
                "</entries></Upgrades><Mutexes><entries size=\"1\"><entry><MutexUpgrades><entries size=\"2\"><entry>2703</entry><entry>2701</entry></entries></MutexUpgrades>" +
                "<MaxUpgradeCount>1</MaxUpgradeCount></entry></entries></Mutexes>" +
                "<RecipesToLearnIfEncounteredRecipeUsingThisWorkstation><entries size=\"0\"></entries></RecipesToLearnIfEncounteredRecipeUsingThisWorkstation></object>",
            "InteractiveContexts/_WorkstationUpgradeTestsBench.xml", ControlCommandTests.EntityDefinition("EntityPrototype", 2795, "BENCH",
                "<entry><object type=\"ylands.WorkstationFacet\"><WorkstationDefinition>2796</WorkstationDefinition><CraftingTimeMultiplier>1</CraftingTimeMultiplier></object></entry>"));
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            var player = Player.Create(Vector3.zero, Quaternion.identity, new CharacterBodyDescriptor(), "Tester", default(Suid));
            player.AddToWorld(world, null);
            var connection = BlueprintTests.ServeOneClient(player);
            var benchPrototype = g.DB.GetEntity(new AssetID(2795));
            var bench = Entity.Create(benchPrototype, Vector3.one, Quaternion.identity, benchPrototype.WorldPrefabs[0]);
            bench.AddToWorld(world, null);
            var workstation = bench.GetModule<WorkstationModule>();

            var fireAdd = typeof(g).Assembly.GetType("ylands.CmdWorkstationUpgradeMod").GetMethod("FireAdd");
            var current = typeof(PlayerController).GetField("_currentLocalCommand", BindingFlags.Static | BindingFlags.NonPublic);
            // Order matters: 2703 fills the mutex, 2702 is outside it, and 2701 then finds the
            // mutex full.
            foreach (int id in new[] { 2703, 2702, 2701 })
            {
                // Each pass adds one fresh item to the player and fires its install with that
                // stack.
                fireAdd.Invoke(null, new object[] { workstation, player.AddItem(g.DB.GetItem(new AssetID(id)), 1, InventoryChangeCause.CRAFT, true) });
                var command = (IControlCommand)current.GetValue(null);
                current.SetValue(null, null);
                command.IssuingConnection = connection;
                command.ExecuteMaster(player);
            }

            // Upgrades are listed in install order; 2701 is missing because the mutex already
            // holds 2703.
            Assert.Equal(new[] { 2703, 2702 }, workstation.Upgrades.Select(x => x.Item.Prototype.ID.m_Id));
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
