using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using ylands;
using ylands.mp;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class KeyNameTests
{
    // The host's player pairs a blank key with a chest: the prompt to name the key reaches the player's local state,
    // and the answer typed into it goes to the server as the player's request and names the key.
    [Fact]
    public void AnswerToTheKeyNamePromptNamesTheKey()
    {
        string definitions = ChargeItemTests.Define(
            (9810, "NAMEDCHEST", new[] {
                "<entry><object type=\"ylands.ContainerFacet\"><SlotCount>4</SlotCount><Tags><entries size=\"0\"></entries></Tags></object></entry>",
                "<entry><object type=\"ylands.LockFacet\"></object></entry>" }),
            (9811, "NAMEDKEY", new[] { ChargeItemTests.Item, "<entry><object type=\"ylands.KeyFacet\"></object></entry>" }));
        var server = new GameObject("Server").AddComponent<Server>();
        server.BoltStartDone();
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            var player = new Player();
            var local = new Queue<WorldUpdate>();
            server.CreateLocalConnection("host", local).Player = player;
            WorldUpdateDispatcher.ClearDispatchers();
            WorldUpdateDispatcher.PushCurrent(new ServerWorldUpdateDispatcher { Connections = server.Connections });
            typeof(QueryUserInput).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var chestPrototype = g.DB.GetEntity(new AssetID(9810));
            var chest = Entity.Create(chestPrototype, Vector3.one, Quaternion.identity, chestPrototype.WorldPrefabs[0]);
            chest.AddToWorld(world, null);
            var key = Item.Create(g.DB.GetItem(new AssetID(9811)), 1);
            key.Object.AddToWorld(world, null);
            key.Entity._storage = player;

            chest.HandleEvent("lock", key.Entity.GetModule<KeyModule>());
            var prompt = local.OfType<QueryUserInput.TextInputQueryWithYuid>().Single();
            // The prompt panel's submit button, then the server's frame takes in the players' requests.
            typeof(QueryUserInput.TextInputQuery).GetMethod("SubmitHandler", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(prompt, new object[] { "Cellar" });
            server.ProcessIncomingMessages();

            Assert.Equal("Cellar", key.Entity.NameTr);
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
            g.GameState = null;
            server.BoltShutdownBegin(null);
            Object.DestroyImmediate(server.gameObject);
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
