using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ylands;
using ylands.mp;
using ylands.persistence;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class SpawnChainTests
{
    static string Link(string id, int entityId, int maxHp, string transitions)
    {
        return "<item><ID>" + id + "</ID><Prototype><object type=\"ylands.EntityPrototype\"><ID>" + entityId + "</ID><Name>BUSH_" + id + "</Name><MaxHP>" + maxHp + "</MaxHP>" +
            "<WorldPrefabs><entries size=\"1\"><entry>Ylands10/BUSH</entry></entries></WorldPrefabs></object></Prototype>" +
            transitions + "</item>";
    }

    // A bush that grows: its entity turns into the next link's entity in place, keeping its damage as the transition
    // says, on the master and on each client.
    [Fact]
    public void EventMovesTheEntityAlongItsChainOnTheMasterAndTheClient()
    {
        string extra = Path.Combine(Path.GetTempPath(), "Ylands10Sc" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(extra, "Definitions", "SpawnChains"));
        File.WriteAllText(Path.Combine(extra, "Definitions", "SpawnChains", "_BUSH.xml"),
            "<object type=\"ylands.SpawnChain\"><ID>130</ID><Name>BUSH</Name><root>SMALL</root><links size=\"2\">" +
            Link("SMALL", 131, 10, "<transitions size=\"1\"><transition><target>BIG</target><event>grow</event><spawndrop>false</spawndrop><retainHp>true</retainHp></transition></transitions>") +
            Link("BIG", 132, 50, "<transitions size=\"0\"></transitions>") +
            "</links></object>");
        Resources.RegisterPrefab("Ylands10/BUSH", () => new GameObject("BUSH"));
        Resources.Folders.Add(DefinitionsTests.ShippedResources());
        Resources.Folders.Add(extra);
        DataSource.Reload();
        var queue = BlueprintTests.ServeOneClient().WorldUpdates;
        try
        {
            var world = new WorldData(new YlandSettings());
            world._SetReplicationCounters(1);
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            var chain = g.DB.GetSC(new AssetID(130));
            var bush = EntityUtility.CreateScLink(new SpawnChainBehaviorModule { Link = chain.Root }, Vector3.one, Quaternion.identity);
            bush.AddToWorld(world, null);
            bush._SetProperty((int)EntityProperties.HP, 4);
            queue.Clear();
            // The client holds the same bush.
            var clientWorld = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), clientWorld);
            EntityUtility.CreateScLink(new SpawnChainBehaviorModule { Link = chain.Root }, Vector3.one, Quaternion.identity, bush.Uid).AddToWorld(clientWorld, null);
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);

            Assert.True(bush.HandleEvent("grow", null));
            BlueprintTests.SendToClient(queue, clientWorld);

            Assert.Equal(new AssetID(132), world.GetEntity(bush.Uid).Prototype.ID);
            Assert.Equal(4, world.GetEntity(bush.Uid).HP); // the transition keeps the damage taken
            Assert.Equal(new AssetID(132), clientWorld.GetEntity(bush.Uid).Prototype.ID);
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(extra);
        }
    }
}
