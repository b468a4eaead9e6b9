using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UdpKit;
using UnityEngine;
using Xunit;
using ylands;
using ylands.mp;
using ylands.scripts;

[Collection("Engine")]
public class ControlCommandTests
{
    // An entity prototype as the definitions hold it: one world prefab, no classes, the given facets.
    internal static string EntityDefinition(string type, int id, string name, string facets = "")
    {
        return "<object type=\"ylands." + type + "\"><ID>" + id + "</ID><Name>" + name + "</Name><Class><entries size=\"0\"></entries></Class>" +
            "<WorldPrefabs><entries size=\"1\"><entry>Ylands8/" + name + "</entry></entries></WorldPrefabs>" +
            "<Facets><entries size=\"" + (facets.Length == 0 ? 0 : 1) + "\">" + facets + "</entries></Facets></object>";
    }

    internal static string ItemDefinition(int id, string name, string itemFields)
    {
        return EntityDefinition("EntityPrototype", id, name, "<entry><object type=\"ylands.ItemPrototype\">" + itemFields + "</object></entry>");
    }

    // Loads the shipped definitions and the given ones (file under Definitions/ and its text) from a Resources
    // folder of the test's own; returns that folder for DefinitionsTests.RemoveDefinitions.
    internal static string LoadDefinitions(params string[] pathsAndTexts)
    {
        string folder = Path.Combine(Path.GetTempPath(), "Ylands8Defs" + Guid.NewGuid().ToString("N"));
        for (int i = 0; i < pathsAndTexts.Length; i += 2)
        {
            string path = Path.Combine(folder, "Definitions", pathsAndTexts[i]);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, pathsAndTexts[i + 1]);
            string name = Path.GetFileNameWithoutExtension(path).TrimStart('_');
            Resources.RegisterPrefab("Ylands8/" + name, () => new GameObject(name));
        }
        Resources.Folders.Add(DefinitionsTests.ShippedResources());
        Resources.Folders.Add(folder);
        DataSource.Reload();
        return folder;
    }

    // A stone item (102), a rope item (103), a hat (104), a chest of four slots (105), the male player (3) and a recipe (1) that makes one rope from
    // three stones.
    static string LoadItemDefinitions()
    {
        return LoadDefinitions(
            "InteractiveContexts/_STONE.xml", ItemDefinition(102, "STONE", "<MaxStackCount>10</MaxStackCount>"),
            "InteractiveContexts/_ROPE.xml", ItemDefinition(103, "ROPE", "<MaxStackCount>5</MaxStackCount>"),
            "InteractiveContexts/_PLAYER.xml", EntityDefinition("PlayerPrototype", 3, "PLAYER"),
            "InteractiveContexts/_HAT.xml", ItemDefinition(104, "HAT", "<MaxStackCount>1</MaxStackCount><EquipSlot>HEAD</EquipSlot>" +
                "<OnEquipPassiveSkills><entries size=\"0\"></entries></OnEquipPassiveSkills>" +
                "<OnEquipPassiveAttributes><entries size=\"0\"></entries></OnEquipPassiveAttributes>"),
            "InteractiveContexts/_CHEST.xml", EntityDefinition("EntityPrototype", 105, "CHEST",
                "<entry><object type=\"ylands.ContainerFacet\"><SlotCount>4</SlotCount><Tags><entries size=\"0\"></entries></Tags></object></entry>"),
            "Recipes/_ROPE.xml", "<object type=\"ylands.Recipe\"><ID>1</ID><ItemProduct><Item>103</Item><Count>1</Count></ItemProduct>" +
                "<LearnIfAllIngredientsWereEncountered>false</LearnIfAllIngredientsWereEncountered>" +
                "<Ingredients><entries size=\"1\"><entry><Type>ITEM_PROTOTYPE</Type><Item>102</Item><Count>3</Count></entry></entries></Ingredients></object>");
    }

    // Runs the body in a world in play on this peer, which is the master and keeps the local player's state, with one
    // player in it; the item definitions are loaded for it.
    internal static void InPlay(Action<Player> body)
    {
        var dispatcher = WorldUpdateDispatcher.CurrentDispatcher;
        string definitions = LoadItemDefinitions();
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            g.LocalState = new ClientGameState(g.GameState, new Queue<WorldUpdate>(), new Queue<ArraySegment<byte>>(), new Queue<ServerToClientMessage>());
            WorldUpdateDispatcher.ClearDispatchers();
            WorldUpdateDispatcher.CurrentDispatcher = LocalUpdateDispatcher.Instance;
            var player = Player.Create(Vector3.zero, Quaternion.identity, new CharacterBodyDescriptor(), "Tester", default(Suid));
            player.AddToWorld(world, null);
            body(player);
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
            WorldUpdateDispatcher.CurrentDispatcher = dispatcher;
            g.LocalState = null;
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }

    // The command fired this frame, carried the game's way: the player controller numbers it in its stream and keeps
    // it until the response comes; the network writes it as bytes that the master reads back and executes for the
    // issuing player; then this peer takes in the master's updates, the response among them.
    static IControlCommand SendToMaster(Player player)
    {
        var field = typeof(PlayerController).GetField("_currentLocalCommand", BindingFlags.Static | BindingFlags.NonPublic);
        var command = (IControlCommand)field.GetValue(null);
        field.SetValue(null, null);
        command.Issuer = player;
        command.Id = new ControlCommandId(g.LocalState.OpenCommandStream(), 0);
        g.LocalState.EnqueueSequencedCommand(command);

        var packet = new UdpPacket();
        command.Write(packet);
        packet.Position = 0;
        var received = (IControlCommand)Activator.CreateInstance(command.GetType(), true);
        received.Read(packet);
        received.Issuer = player;
        received.IsFirstExecution = true;
        received.ExecuteMaster(player);

        g.LocalState.ProcessPendingMessages();
        return received;
    }

    [Fact]
    public void CraftCommandSentToTheMasterTurnsStonesIntoRopeAndItsResponseFindsTheCommand()
    {
        InPlay(player =>
        {
            player.AddItem(g.DB.GetItem(new AssetID(102)), 7, InventoryChangeCause.CRAFT, true);

            CmdCraft.Fire(g.DB.GetRecipe(new AssetID(1)), 2);
            SendToMaster(player);

            Assert.Equal(1, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(102))));
            Assert.Equal(2, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(103))));
            // The master's response came back to this peer and found its command: the recipe heads the history.
            Assert.Same(g.DB.GetRecipe(new AssetID(1)), player.KnowHow.GetCraftingHistory()[0]);
        });
    }

    [Fact]
    public void CommandThatFailsOnTheMasterIsReportedAndAnsweredWithAnInternalError()
    {
        var error = Console.Error;
        var log = new StringWriter();
        var results = new List<CmdCraft.RC>();
        Action<CmdCraft.Response> onResponse = response => results.Add(response.Result);
        WorldUpdateSubscription.Subscribe(onResponse);
        Console.SetError(log);
        try
        {
            InPlay(player =>
            {
                // A recipe the master does not know.
                CmdCraft.Fire(new Recipe { ID = new AssetID(99) }, 1);
                SendToMaster(player);
            });

            Assert.Contains("error executing 'CmdCraft { recipeId: 99 }': Object reference not set", log.ToString());
            Assert.Equal(CmdCraft.RC.INTERNAL_ERROR, Assert.Single(results));
        }
        finally
        {
            Console.SetError(error);
            WorldUpdateSubscription.Unsubscribe(onResponse);
        }
    }

    [Fact]
    public void EquipCommandMovesTheHatFromTheInventoryToTheHeadAndTheOldHatBack()
    {
        InPlay(player =>
        {
            var hat = g.DB.GetItem(new AssetID(104));
            var first = player.AddItem(hat, 1, InventoryChangeCause.CRAFT, true);
            var second = player.AddItem(hat, 1, InventoryChangeCause.CRAFT, true);

            CmdEquip.Fire(first, EquipmentSlot.HEAD);
            SendToMaster(player);
            CmdEquip.Fire(second, EquipmentSlot.HEAD);
            SendToMaster(player);

            Assert.Same(second, player.GetEquippedItem(EquipmentSlot.HEAD));
            Assert.Equal(new[] { first }, player.Inventory.AllItems);
        });
    }

    [Fact]
    public void WithdrawCommandTopsUpTheInventoryStackFromTheOpenChest()
    {
        InPlay(player =>
        {
            var stone = g.DB.GetItem(new AssetID(102));
            var chestPrototype = g.DB.GetEntity(new AssetID(105));
            var chest = Entity.Create(chestPrototype, Vector3.one, Quaternion.identity, chestPrototype.WorldPrefabs[0]);
            var container = chest.GetModule<ContainerModule>();
            var stored = Item.Create(stone, 8);
            container.Content.MergeOrAddUnchecked(stored, ItemCountChangeCause.Unspecified);
            chest.AddToWorld(player.World, null);
            container._OpenBy(player);
            player.AddItem(stone, 4, InventoryChangeCause.CRAFT, true);

            CmdContainerWithdraw.Fire(container, stored, 0);
            SendToMaster(player);

            Assert.Equal(10, player.Inventory[0].Count);
            Assert.Equal(2, stored.Count);
            Assert.Same(stored, container.Content[0]);
        });
    }
}
