using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UdpKit;
using UnityEngine;
using Xunit;
using ylands;
using ylands.mp;
using ylands.persistence;
using ylands.scripts;

[Collection("Engine")]
public class ControlCommandTests
{
    // An entity prototype as the definitions hold it: one world prefab (registered here), no classes, the given facets.
    internal static string EntityDefinition(string type, int id, string name, string facets = "", string fields = "")
    {
        Resources.RegisterPrefab("ControlCommandTests/" + name, () => new GameObject(name));
        return "<object type=\"ylands." + type + "\"><ID>" + id + "</ID><Name>" + name + "</Name>" + fields + "<Class><entries size=\"0\"></entries></Class>" +
            "<WorldPrefabs><entries size=\"1\"><entry>ControlCommandTests/" + name + "</entry></entries></WorldPrefabs>" +
            "<Facets><entries size=\"" + (facets.Split(new[] { "<entry>" }, StringSplitOptions.None).Length - 1) + "\">" + facets + "</entries></Facets></object>";
    }

    internal static string ItemDefinition(int id, string name, string itemFields, string facets = "", string fields = "")
    {
        return EntityDefinition("EntityPrototype", id, name, "<entry><object type=\"ylands.ItemPrototype\">" + itemFields + "</object></entry>" + facets, fields);
    }

    // Loads the shipped definitions and the given ones (file under Definitions/ and its text) from a Resources
    // folder of the test's own; returns that folder for DefinitionsTests.RemoveDefinitions. The engine keeps what it
    // loaded by path, so the files are named after this class, apart from other tests' definitions.
    internal static string LoadDefinitions(params string[] pathsAndTexts)
    {
        string folder = Path.Combine(Path.GetTempPath(), "ControlCommandTests" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        for (int i = 0; i < pathsAndTexts.Length; i += 2)
        {
            string path = Path.Combine(folder, "Definitions", pathsAndTexts[i]);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, pathsAndTexts[i + 1]);
        }
        Resources.Folders.Add(DefinitionsTests.ShippedResources());
        Resources.Folders.Add(folder);
        DataSource.Reload();
        return folder;
    }

    // Beside the shipped fibre (2701), cloth (2702), helmet (2710), loom (2704, whose recipe 2706 weaves three fibres
    // into a cloth), rope (2744, made of two fibres in hand by recipe 2745), chest of four slots (2730), shirt (2749) and
    // red dye (2748): an axe (106) and a repair kit that mends 25 (107), which nothing shipped is; the player's
    // prototype is shipped.
    static string LoadItemDefinitions()
    {
        return LoadDefinitions(
            "InteractiveContexts/_ControlCommandAxe.xml", ItemDefinition(106, "AXE", "<MaxStackCount>1</MaxStackCount>", "", "<MaxHP>100</MaxHP>"),
            "InteractiveContexts/_ControlCommandRepairKit.xml", ItemDefinition(107, "REPAIR KIT", "<MaxStackCount>5</MaxStackCount>",
                "<entry><object type=\"ylands.ItemRepairKitFacet\"><AmountRepaired>25</AmountRepaired></object></entry>"));
    }

    // The start's layers, and the layers and masks that the game sets up once from them before the first scene; the
    // command line and the Resources folders stay as the caller set them.
    internal static void SetUpLayers()
    {
        var folders = Resources.Folders.ToArray();
        Start.Program.Setup(new[] { "-resources:" + DefinitionsTests.ShippedResources() });
        Commandline.Set(new string[0]);
        Resources.Folders.Clear();
        Resources.Folders.AddRange(folders);
        typeof(Constants).GetMethod("Initialize", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
    }

    // Runs the body in a world in play on this peer, which is the master and keeps the local player's state, with one
    // player in it; the item definitions are loaded for it.
    internal static void InPlay(Action<Player> body)
    {
        var dispatcher = WorldUpdateDispatcher.CurrentDispatcher;
        SetUpLayers();
        string definitions = LoadItemDefinitions();
        float unpausedReal = YTime.UnpausedReal, real = YTime.Real, realDt = YTime.RealDt, gameDt = YTime.GameDt;
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            // A second into play, as the world's simulation sets the frame's clocks.
            YTime.Update(1f, 0f, 1f, 0f, 0f, 0f);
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
            YTime.Update(unpausedReal, 0f, real, realDt, 0f, gameDt);
        }
    }

    // The command fired this frame, carried the game's way: the player controller numbers it in its stream and keeps
    // it until the response comes; the network writes it as bytes that the master reads back and executes for the
    // issuing player; then this peer takes in the master's updates, the response among them.
    internal static IControlCommand SendToMaster(Player player)
    {
        var received = CarryToMaster(player);
        g.LocalState.ProcessPendingMessages();
        return received;
    }

    // The same up to the master's execution; the master's updates wait in this peer's queue.
    static IControlCommand CarryToMaster(Player player)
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
        Assert.Equal(command.Id.Packed, received.Id.Packed);
        received.Issuer = player;
        received.IsFirstExecution = true;
        received.ExecuteMaster(player);

        return received;
    }

    [Fact]
    public void CraftCommandSentToTheMasterTurnsFibresIntoRopesAndItsResponseFindsTheCommand()
    {
        InPlay(player =>
        {
            player.AddItem(g.DB.GetItem(new AssetID(2701)), 7, InventoryChangeCause.CRAFT, true);

            WuLearnRecipe.Fire(player, g.DB.GetRecipe(new AssetID(2745))); // (a rope is learnt once its fibres are found)
            CmdCraft.Fire(g.DB.GetRecipe(new AssetID(2745)), 2);
            SendToMaster(player);

            Assert.Equal(3, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(2701))));
            Assert.Equal(2, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(2744))));
            // The master's response came back to this peer and found its command: the recipe heads the history.
            Assert.Same(g.DB.GetRecipe(new AssetID(2745)), player.KnowHow.GetCraftingHistory()[0]);
        });
    }

    // Asked for more ropes than its fibres make, the master makes what it can and answers OK.
    [Fact]
    public void CraftCommandForMoreRopesThanTheFibresMakeCraftsWhatItCanAndIsAnsweredOk()
    {
        var results = new List<CmdCraft.RC>();
        Action<CmdCraft.Response> onResponse = response => results.Add(response.Result);
        WorldUpdateSubscription.Subscribe(onResponse);
        try
        {
            InPlay(player =>
            {
                player.AddItem(g.DB.GetItem(new AssetID(2701)), 5, InventoryChangeCause.CRAFT, true);

                WuLearnRecipe.Fire(player, g.DB.GetRecipe(new AssetID(2745)));
                CmdCraft.Fire(g.DB.GetRecipe(new AssetID(2745)), 3);
                SendToMaster(player);

                Assert.Equal(1, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(2701))));
                Assert.Equal(2, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(2744))));
            });

            Assert.Equal(CmdCraft.RC.OK, Assert.Single(results));
        }
        finally
        {
            WorldUpdateSubscription.Unsubscribe(onResponse);
        }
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
    public void EquipCommandMovesTheHelmetFromTheInventoryToTheHeadAndTheOldHelmetBack()
    {
        InPlay(player =>
        {
            var helmet = g.DB.GetItem(new AssetID(2710));
            var first = player.AddItem(helmet, 1, InventoryChangeCause.CRAFT, true);
            var second = player.AddItem(helmet, 1, InventoryChangeCause.CRAFT, true);

            CmdEquip.Fire(first, EquipmentSlot.HEAD);
            SendToMaster(player);
            CmdEquip.Fire(second, EquipmentSlot.HEAD);
            SendToMaster(player);

            Assert.Same(second, player.GetEquippedItem(EquipmentSlot.HEAD));
            Assert.Equal(new[] { first }, player.Inventory.AllItems);
        });
    }

    [Fact]
    public void HotbarSetCommandMovesTheClothToTheChosenSlotAndActivatesIt()
    {
        InPlay(player =>
        {
            var cloth = player.AddItem(g.DB.GetItem(new AssetID(2702)), 1, InventoryChangeCause.CRAFT, true);
            player._hotbarSlots[0] = new HotbarSlotData(cloth);

            CmdHotbarSet.Fire(new HotbarSlotData(cloth), 3, true, true);
            SendToMaster(player);

            Assert.Equal(new[] { 3 }, player.FindHotbarIndicesOf(cloth));
            Assert.Equal(3, player.GetActiveHotbarSlotIndex());
        });
    }

    [Fact]
    public void HotbarSetCommandTakesTheClothOutOfTheLastSlot()
    {
        InPlay(player =>
        {
            var cloth = player.AddItem(g.DB.GetItem(new AssetID(2702)), 1, InventoryChangeCause.CRAFT, true);
            player._hotbarSlots[Player.HOTBAR_SLOT_COUNT - 1] = new HotbarSlotData(cloth);

            CmdHotbarSet.Fire(new HotbarSlotData(cloth), 3, true);
            SendToMaster(player);

            Assert.Equal(new[] { 3 }, player.FindHotbarIndicesOf(cloth));
        });
    }

    [Fact]
    public void InventorySwapCommandSplitsTheStackIntoTheEmptySlot()
    {
        InPlay(player =>
        {
            var fibre = g.DB.GetItem(new AssetID(2701));
            player.AddItem(fibre, 7, InventoryChangeCause.CRAFT, true);

            // What the inventory panel sends when the player drags three of the fibres to the next slot.
            FireInternal("CmdInventorySwap", 0, 1, 3);
            SendToMaster(player);

            Assert.Equal(4, player.Inventory[0].Count);
            Assert.Equal(3, player.Inventory[1].Count);
            Assert.Same(fibre, player.Inventory[1].Prototype);
        });
    }

    [Fact]
    public void WithdrawCommandTopsUpTheInventoryStackFromTheOpenChest()
    {
        InPlay(player =>
        {
            var fibre = g.DB.GetItem(new AssetID(2701));
            var chest = CreateEntity(2730);
            var container = chest.GetModule<ContainerModule>();
            var stored = Item.Create(fibre, 8);
            container.Content.MergeOrAddUnchecked(stored, ItemCountChangeCause.Unspecified);
            chest.AddToWorld(player.World, null);
            container._OpenBy(player);
            player.AddItem(fibre, 4, InventoryChangeCause.CRAFT, true);

            CmdContainerWithdraw.Fire(container, stored, 0);
            SendToMaster(player);

            Assert.Equal(10, player.Inventory[0].Count);
            Assert.Equal(2, stored.Count);
            Assert.Same(stored, container.Content[0]);
        });
    }

    // An entity of the prototype, a step away from the player.
    static Entity CreateEntity(int id)
    {
        var prototype = g.DB.GetEntity(new AssetID(id));
        return Entity.Create(prototype, Vector3.one, Quaternion.identity, prototype.WorldPrefabs[0]);
    }

    // Fires one of the game's commands that are not public.
    static void FireInternal(string command, params object[] arguments)
    {
        typeof(IControlCommand).Assembly.GetType("ylands." + command).GetMethod("Fire").Invoke(null, arguments);
    }

    // The question that the master's last update asks this peer's player (the update is the game's own, not public).
    static string QuestionAsked()
    {
        var asked = g.LocalState._localWorldUpdates.Last(update => update.GetType().Name == "WuAskPlayerQuestion");
        return (string)asked.GetType().GetField("Question").GetValue(asked);
    }

    [Fact]
    public void AnswerToAScriptsQuestionReachesTheMasterAndRunsTheMatchingOptionsActions()
    {
        InPlay(player =>
        {
            var sure = new EditQuestionPlayerAction { Questioner = new ScriptTriggerObjectEntity(), Responder = new ScriptTriggerObjectEntity(), Question = "Sure?" };
            var ready = new EditQuestionPlayerAction
            {
                Questioner = new ScriptTriggerObjectEntity(),
                Responder = new ScriptTriggerObjectEntity(),
                Question = "Ready?",
                Options = new[] { new EditAskPlayerOption { Option = "yes", Action = new EditScriptAction[] { sure } } },
            };
            ready.Execute(player);
            Assert.Equal("Ready?", QuestionAsked());

            // What the question panel sends when the player types the answer.
            FireInternal("CmdAnswerQuestion", "Yes");
            CarryToMaster(player);

            Assert.Equal("Sure?", QuestionAsked());
        });
    }

    [Fact]
    public void ClaimFromTheCatalogGivesAStackOnlyToAPlayerWithTheCatalogue()
    {
        InPlay(player =>
        {
            var fibre = g.DB.GetItem(new AssetID(2701));
            var catalogFibre = g.DB.CatalogItems.Single(item => item.Prototype == fibre);
            // What the catalogue panel sends when the player takes five fibres.
            FireInternal("CmdClaimCatalogItem", catalogFibre, 5);
            SendToMaster(player);
            Assert.Equal(0, player.Inventory.CountStacks(fibre));

            // The catalogue as the editor's free mode grants it.
            player.ModBaseAttribute(PlayerAttribute.CATALOGUE, 100f);
            FireInternal("CmdClaimCatalogItem", catalogFibre, 5);
            SendToMaster(player);
            Assert.Equal(5, player.Inventory.CountStacks(fibre));
            Assert.NotSame(catalogFibre, player.Inventory[0]);
        });
    }

    [Fact]
    public void DropCommandLeavesPartOfTheStackInTheWorldBesideThePlayer()
    {
        InPlay(player =>
        {
            var fibre = g.DB.GetItem(new AssetID(2701));
            var stack = player.AddItem(fibre, 7, InventoryChangeCause.CRAFT, true);
            // The ground under the player, its top half a unit down.
            var ground = new GameObject("Ground") { layer = Constants.Instance.LayerTerrain };
            ground.transform.position = new Vector3(0f, -1f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 20f);

            CmdDrop.Fire(stack, 3);
            try
            {
                SendToMaster(player);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(ground);
            }

            Assert.Equal(4, stack.Count);
            var dropped = player.World._newEntities.Select(added => added._1.GetModule<Item>()).Single(item => item != null && item != stack);
            Assert.Equal(3, dropped.Count);
            Assert.Null(dropped.Object.Storage);
            Assert.Equal(-0.5f, dropped.Object.Position.y, 3);
            Assert.InRange(new Vector2(dropped.Object.Position.x, dropped.Object.Position.z).magnitude, 1f, 2f);
        });
    }

    [Fact]
    public void RepairCommandUsesOneKitToMendTheAxe()
    {
        InPlay(player =>
        {
            var axe = player.AddItem(g.DB.GetItem(new AssetID(106)), 1, InventoryChangeCause.CRAFT, true);
            var kits = player.AddItem(g.DB.GetItem(new AssetID(107)), 3, InventoryChangeCause.CRAFT, true);
            axe.Entity.HP = 60;

            var responses = new List<CmdRepairItem.Response>();
            Action<CmdRepairItem.Response> onResponse = responses.Add;
            WorldUpdateSubscription.Subscribe(onResponse);
            IControlCommand command;
            try
            {
                CmdRepairItem.Fire(axe);
                command = SendToMaster(player);
            }
            finally
            {
                WorldUpdateSubscription.Unsubscribe(onResponse);
            }

            Assert.Equal(85, axe.Entity.HP);
            Assert.Equal(2, kits.Count);
            // A client reads the master's response as bytes, its command still waiting for it, and keeps the mended HP.
            g.LocalState.EnqueueSequencedCommand(command);
            var bytes = new BinarySerializer();
            Assert.Single(responses).Write(bytes);
            ((WorldUpdate)Message.Read(new BinaryDeserializer(bytes.Bytes, 0))).UpdateClientState(g.LocalState);
            Assert.Equal(85, axe.Entity.HP);
        });
    }

    // The lamp (2802) fully recharged with no recharger named, as Fire's default leaves it.
    [Fact]
    public void FullRechargeCommandWithoutARechargerReachesTheMaster()
    {
        InPlay(player =>
        {
            var lamp = player.AddItem(g.DB.GetItem(new AssetID(2802)), 1, InventoryChangeCause.CRAFT, true);

            CmdFullRecharge.Fire(lamp.Entity.GetModule<RechargeableModule>());
            var received = (CmdFullRecharge)SendToMaster(player);

            Assert.Equal(lamp.Uid, received.Rechargeable);
            Assert.True(received.Recharger.IsEmpty);
        });
    }

    [Fact]
    public void JobStartedOnTheLoomTakesTheFibresAndItsClothIsClaimedFromTheStashOnceTheTimeHasPassed()
    {
        InPlay(player =>
        {
            var fibre = g.DB.GetItem(new AssetID(2701));
            var loom = CreateEntity(2704);
            loom.AddToWorld(player.World, null);
            var workstation = loom.GetModule<WorkstationModule>();
            player.AddItem(fibre, 3, InventoryChangeCause.CRAFT, true);
            WuLearnRecipe.Fire(player, g.DB.GetRecipe(new AssetID(2706))); // as a player with the fibres knows the cloth

            CmdWorkstationStartJob.Fire(workstation, g.DB.GetRecipe(new AssetID(2706)));
            SendToMaster(player);
            Assert.Equal(0, player.Inventory.CountStacks(fibre));

            // A minute of the world's real time.
            player.World.RealTimeSeconds += 61f;
            player.World._workstationSimulation.Simulate();
            var cloth = Assert.Single(workstation.Stash);
            FireInternal("CmdWorkstationClaimStashItem", workstation, cloth);
            SendToMaster(player);

            Assert.Empty(workstation.Stash);
            Assert.Equal(1, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(2702))));
        });
    }

    [Fact]
    public void DyeCommandColoursTheShirtAndUsesUpOneDye()
    {
        InPlay(player =>
        {
            var shirt = player.AddItem(g.DB.GetItem(new AssetID(2749)), 1, InventoryChangeCause.CRAFT, true);
            var dyes = player.AddItem(g.DB.GetItem(new AssetID(2748)), 2, InventoryChangeCause.CRAFT, true);

            CmdDyeObject.Fire(shirt, dyes);
            SendToMaster(player);

            Assert.Equal(ETextureColors.Red, shirt.CustomColor);
            Assert.Equal(1, dyes.Count);
        });
    }
}
