using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using ylands;
using ylands.mp;
using ylands.persistence;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class ChargeItemTests
{
    internal const string Item = "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>1</MaxStackCount></object></entry>";

    static string Rechargeable(int maxCharge)
    {
        return "<entry><object type=\"ylands.RechargeableFacet\"><MaxCharge>" + maxCharge + "</MaxCharge></object></entry>";
    }

    const string FullCharger = "<entry><object type=\"ylands.RechargerFacet\"><IsCharged>true</IsCharged></object></entry>";

    // Loads the shipped definitions and these entity prototypes (id, name, facets) from a folder of the test's own.
    internal static string Define(params (int id, string name, string[] facets)[] entities)
    {
        string extra = Path.Combine(Path.GetTempPath(), "ChargeItemTests" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(extra, "Definitions", "InteractiveContexts"));
        foreach (var (id, name, facets) in entities)
        {
            File.WriteAllText(Path.Combine(extra, "Definitions", "InteractiveContexts", "_" + name + ".xml"),
                "<object type=\"ylands.EntityPrototype\"><ID>" + id + "</ID><Name>" + name + "</Name>" +
                "<WorldPrefabs><entries size=\"1\"><entry>ChargeItemTests/" + name + "</entry></entries></WorldPrefabs>" +
                "<Facets><entries size=\"" + facets.Length + "\">" + string.Concat(facets) + "</entries></Facets></object>");
            Resources.RegisterPrefab("ChargeItemTests/" + name, () => new GameObject(name));
        }
        Resources.Folders.Add(DefinitionsTests.ShippedResources());
        Resources.Folders.Add(extra);
        DataSource.Reload();
        return extra;
    }

    // A player asks the master to charge a drained lamp: the master takes the full battery whose capacity best fits
    // what the lamp misses, refuses a full one, and the player's client gets each answer.
    [Fact]
    public void MasterChargesFromTheBestFittingFullBatteryAndAnswersTheIssuer()
    {
        // The shipped lamp (100) and battery (80), and a smaller battery of the test's own.
        string definitions = Define((111, "SMALLBATTERY", new[] { Item, Rechargeable(50), FullCharger }));
        var player = new Player();
        var connection = BlueprintTests.ServeOneClient(player);
        var queue = connection.WorldUpdates;
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            typeof(Player).GetProperty("KnowHow").SetValue(player, new PlayerKnowhow(player));
            player.AddToWorld(world, null);
            var items = new List<ylands.Item>();
            foreach (int id in new[] { 2802, 111, 2803 })
            {
                var item = ylands.Item.Create(g.DB.GetItem(new AssetID(id)), 1);
                item.Object.AddToWorld(world, null);
                player._inventory.Slots[items.Count] = item;
                items.Add(item);
            }
            var lamp = items[0].Entity.GetModule<RechargeableModule>();
            lamp.SetCharge(10f);

            // As the player's controller runs them on the master: the lamp, then a battery already full.
            foreach (var target in new[] { items[0], items[1] })
                new CmdChargeItem { Item = target.Uid, IssuingConnection = connection, Issuer = player }.ExecuteMaster(player);

            Assert.Equal(90f, lamp.CurrentCharge);
            // The server writes the client's updates into one batch; the client reads them back in order.
            var sent = new BinarySerializer();
            foreach (var wu in queue) wu.Write(sent);
            var read = new BinaryDeserializer(sent.Bytes, 0);
            Assert.IsType<WuChargeItem>(Message.Read(read));
            Assert.Equal(CmdChargeItem.RC.OK, Assert.IsType<CmdChargeItem.Response>(Message.Read(read)).Result);
            Assert.Equal(CmdChargeItem.RC.INVALID_TARGET, Assert.IsType<CmdChargeItem.Response>(Message.Read(read)).Result);
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
