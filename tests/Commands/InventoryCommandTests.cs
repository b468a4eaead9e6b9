using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;

// The inventory panel's, the chest's, the hotbar's and the item preview's commands, each fired as its panel fires it and
// carried to the master as ControlCommandTests carries them (ControlCommandTests.InPlay: the shipped fibre 2701, cloth
// 2702 and helmet 2710, chest 2730 of four slots).
[Collection("Engine")]
public class InventoryCommandTests
{
    static void Send(Player player)
    {
        ControlCommandTests.SendToMaster(player);
    }

    // Fires one of the game's commands that are not public.
    static void Fire(string command, params object[] arguments)
    {
        typeof(IControlCommand).Assembly.GetType("ylands." + command).GetMethod("Fire").Invoke(null, arguments);
    }

    static ItemPrototype Proto(int id)
    {
        return g.DB.GetItem(new AssetID(id));
    }

    [Fact]
    public void ChestCommandsMoveItemsBetweenTheChestTheInventoryAndTheHeadThenTakeAllAndClose()
    {
        ControlCommandTests.InPlay(player =>
        {
            var chestPrototype = g.DB.GetEntity(new AssetID(2730));
            var chest = Entity.Create(chestPrototype, Vector3.one, Quaternion.identity, chestPrototype.WorldPrefabs[0]);
            var container = chest.GetModule<ContainerModule>();
            var cloth = Item.Create(Proto(2702), 2);
            var helmet = Item.Create(Proto(2710), 1);
            var cap = Item.Create(Proto(2710), 1);
            container.Content.MergeOrAddUnchecked(cloth, ItemCountChangeCause.Unspecified);
            container.Content.MergeOrAddUnchecked(helmet, ItemCountChangeCause.Unspecified);
            container.Content.MergeOrAddUnchecked(cap, ItemCountChangeCause.Unspecified);
            chest.AddToWorld(player.World, null);
            container._OpenBy(player);
            var fibres = player.AddItem(Proto(2701), 7, InventoryChangeCause.CRAFT, true);

            // The whole stack dropped on the cloth's slot: they change places.
            Fire("CmdContainerDeposit", container, fibres, 0);
            Send(player);
            Assert.Same(fibres, container.Content[0]);
            Assert.Same(cloth, player.Inventory[0]);

            Fire("CmdContainerSwapSlots", container, 0, 2);
            Send(player);
            Assert.Same(cap, container.Content[0]);
            Assert.Same(fibres, container.Content[2]);

            Fire("CmdContainerEquip", container, helmet);
            Send(player);
            Assert.Same(helmet, player.GetEquippedItem(EquipmentSlot.HEAD));
            Assert.Null(container.Content[1]);

            // The helmet dropped on the cap's slot: the cap is worn, stored on the player.
            Fire("CmdContainerUnequipAndDeposit", container, helmet, 0);
            Send(player);
            Assert.Same(cap, player.GetEquippedItem(EquipmentSlot.HEAD));
            Assert.Same(player, cap.Object.Storage);
            Assert.Same(helmet, container.Content[0]);

            Fire("CmdContainerDestroyEntry", container, helmet);
            Send(player);
            Assert.Null(container.Content[0]);
            Assert.Null(helmet.World);

            Fire("CmdContainerTakeAll", container);
            Send(player);
            Assert.Equal(0, container.Content.Count);
            Assert.Equal(7, player.Inventory.CountStacks(Proto(2701)));

            CmdContainerClose.Fire(container);
            Send(player);
            Assert.False(container.IsOpen);
        });
    }

    // The chest's commands sent for a chest that the player has not opened change nothing in it.
    [Fact]
    public void ChestCommandsForAChestThePlayerHasNotOpenedLeaveItAsItIs()
    {
        ControlCommandTests.InPlay(player =>
        {
            var chestPrototype = g.DB.GetEntity(new AssetID(2730));
            var chest = Entity.Create(chestPrototype, Vector3.one, Quaternion.identity, chestPrototype.WorldPrefabs[0]);
            var container = chest.GetModule<ContainerModule>();
            var cloth = Item.Create(Proto(2702), 2);
            var cap = Item.Create(Proto(2710), 1);
            container.Content.MergeOrAddUnchecked(cloth, ItemCountChangeCause.Unspecified);
            container.Content.MergeOrAddUnchecked(cap, ItemCountChangeCause.Unspecified);
            chest.AddToWorld(player.World, null);
            var helmet = player.AddItem(Proto(2710), 1, InventoryChangeCause.CRAFT, true);
            CmdEquip.Fire(helmet, EquipmentSlot.HEAD);
            Send(player);

            Fire("CmdContainerTakeAll", container);
            Send(player);
            Assert.Same(cloth, container.Content[0]);
            Assert.Equal(0, player.Inventory.Count);

            Fire("CmdContainerUnequipAndDeposit", container, helmet, 1);
            Send(player);
            Assert.Same(cap, container.Content[1]);
            Assert.Same(helmet, player.GetEquippedItem(EquipmentSlot.HEAD));

            Fire("CmdContainerSwapSlots", container, 0, 1);
            Send(player);
            Assert.Same(cloth, container.Content[0]);
            Assert.Same(cap, container.Content[1]);
        });
    }

    // Fibres from the catalogue dropped on the chest's cloth (sent as the count panel sends them): the cloth comes back
    // to the inventory.
    [Fact]
    public void CatalogStackDepositedOnAnotherItemsSlotGivesThatItemBack()
    {
        ControlCommandTests.InPlay(player =>
        {
            player.ModBaseAttribute(PlayerAttribute.CATALOGUE, 100f);
            var chestPrototype = g.DB.GetEntity(new AssetID(2730));
            var chest = Entity.Create(chestPrototype, Vector3.one, Quaternion.identity, chestPrototype.WorldPrefabs[0]);
            var container = chest.GetModule<ContainerModule>();
            var cloth = Item.Create(Proto(2702), 2);
            container.Content.MergeOrAddUnchecked(cloth, ItemCountChangeCause.Unspecified);
            chest.AddToWorld(player.World, null);
            container._OpenBy(player);

            var deposit = typeof(IControlCommand).Assembly.GetType("ylands.CmdContainerDeposit");
            var command = (IControlCommand)Activator.CreateInstance(deposit);
            deposit.GetProperty("ContainerId").SetValue(command, chest.Uid);
            deposit.GetProperty("ItemRef").SetValue(command, new YItemReference(g.DB.CatalogItems.Single(item => item.Prototype == Proto(2701))));
            deposit.GetProperty("StackCount").SetValue(command, 3);
            ylands.mp.PlayerController.SetCurrentLocalCommand(command);
            Send(player);

            Assert.Equal(3, container.Content[0].Count);
            Assert.Same(Proto(2701), container.Content[0].Prototype);
            Assert.Same(cloth, player.Inventory[0]);
            Assert.Same(player, cloth.Object.Storage);
        });
    }

    [Fact]
    public void HotbarSwapExchangesTwoSlotsAndActivateHoldsTheChosenOne()
    {
        ControlCommandTests.InPlay(player =>
        {
            var cloth = player.AddItem(Proto(2702), 1, InventoryChangeCause.CRAFT, true);
            var fibres = player.AddItem(Proto(2701), 2, InventoryChangeCause.CRAFT, true);
            player._hotbarSlots[0] = new HotbarSlotData(cloth);
            player._hotbarSlots[1] = new HotbarSlotData(fibres);

            // What the hotbar sends when the player drags one slot onto another.
            Fire("CmdHotbarSwap", 0, 1);
            Send(player);
            CmdHotbarActivate.Fire_Slot(1);
            Send(player);

            Assert.Equal(new[] { 1 }, player.FindHotbarIndicesOf(cloth));
            Assert.Equal(new[] { 0 }, player.FindHotbarIndicesOf(fibres));
            Assert.Equal(1, player.GetActiveHotbarSlotIndex());
        });
    }

    // Runs the body in ControlCommandTests.InPlay with these definitions (path under Definitions/, text) beside its own.
    static void InPlayWith(Action<Player> body, params string[] pathsAndTexts)
    {
        string extra = Path.Combine(Path.GetTempPath(), "InventoryCommandTests" + Guid.NewGuid().ToString("N"));
        for (int i = 0; i < pathsAndTexts.Length; i += 2)
            DefinitionsTests.AddDefinition(extra, Path.GetDirectoryName(pathsAndTexts[i]), Path.GetFileName(pathsAndTexts[i]), pathsAndTexts[i + 1]);
        Resources.Folders.Add(extra);
        try
        {
            ControlCommandTests.InPlay(body);
        }
        finally
        {
            Resources.Folders.Remove(extra);
            Directory.Delete(extra, true);
        }
    }

    // The item preview's destroy and extract buttons: part of a stack is thrown away; a helmet made of two cloths
    // (recipe 9700, its cloths extractable) is taken apart into them.
    [Fact]
    public void DestroyRemovesPartOfTheStackAndExtractTurnsTheHelmetBackIntoItsCloths()
    {
        InPlayWith(player =>
        {
            var fibres = player.AddItem(Proto(2701), 7, InventoryChangeCause.CRAFT, true);
            var helmet = player.AddItem(Proto(2710), 1, InventoryChangeCause.CRAFT, true);

            CmdDestroyItem.Fire(fibres, 3);
            Send(player);
            HarvestCommandBase<CmdExtractItemIngredients>.Fire(helmet, 1);
            Send(player);

            Assert.Equal(4, fibres.Count);
            Assert.Equal(0, player.Inventory.CountStacks(Proto(2710)));
            Assert.Equal(2, player.Inventory.CountStacks(Proto(2702)));
        }, "Recipes/InventoryCommandHelmet", "<object type=\"ylands.Recipe\"><ID>9700</ID><ItemProduct><Item>2710</Item><Count>1</Count></ItemProduct>" +
            "<LearnIfAllIngredientsWereEncountered>false</LearnIfAllIngredientsWereEncountered><Ingredients><entries size=\"1\"><entry>" +
            "<Type>ITEM_PROTOTYPE</Type><Item>2702</Item><Count>2</Count><Extractable>true</Extractable></entry></entries></Ingredients></object>");
    }

    // The workstation panel's upgrade slot: the shuttle is fitted to the loom (which takes one shuttle as its upgrade) out
    // of the inventory, then taken off back into it.
    [Fact]
    public void UpgradeModFitsTheShuttleToTheLoomAndTakesItBackOff()
    {
        ControlCommandTests.InPlay(player =>
        {
            var prototype = g.DB.GetEntity(new AssetID(2704));
            var loom = Entity.Create(prototype, Vector3.one, Quaternion.identity, prototype.WorldPrefabs[0]);
            loom.AddToWorld(player.World, null);
            var workstation = loom.GetModule<WorkstationModule>();
            var shuttle = player.AddItem(Proto(2703), 1, InventoryChangeCause.CRAFT, true);
            var type = typeof(IControlCommand).Assembly.GetType("ylands.CmdWorkstationUpgradeMod");

            type.GetMethod("FireAdd").Invoke(null, new object[] { workstation, shuttle });
            Send(player);
            Assert.Same(shuttle, Assert.Single(workstation.Upgrades).Item);
            Assert.Equal(0, player.Inventory.Count);

            type.GetMethod("FireRemove").Invoke(null, new object[] { workstation, shuttle });
            Send(player);
            Assert.Empty(workstation.Upgrades);
            Assert.Same(shuttle, player.Inventory[0]);
        });
    }

    // The player builds a loom in place (the craft-in-place placer's command) from a recipe it knows (9703, a loom of
    // three fibres, as no shipped recipe builds an entity of ingredients): the fibres are used up and the loom stands
    // where the preview was.
    [Fact]
    public void PlaceCraftUsesTheFibresAndPutsTheLoomWhereThePreviewWas()
    {
        InPlayWith(player =>
        {
            var recipe = g.DB.GetRecipe(new AssetID(9703));
            WuLearnRecipe.Fire(player, recipe);
            player.AddItem(Proto(2701), 4, InventoryChangeCause.CRAFT, true);

            Fire("CmdPlaceCraft", PlacingMode.Grid, recipe, default(EntityVariantDescriptor), new Vector3(2, 0, 1), Quaternion.identity, null);
            Send(player);

            Assert.Equal(1, player.Inventory.CountStacks(Proto(2701)));
            var loom = Assert.Single(player.World._entities.Values, e => e.Prototype.ID == new AssetID(2704));
            Assert.Equal(new Vector3(2, 0, 1), loom.Position);
        }, "Recipes/InventoryCommandLoom", "<object type=\"ylands.Recipe\"><ID>9703</ID><EntityProduct>2704</EntityProduct>" +
            "<LearnIfAllIngredientsWereEncountered>false</LearnIfAllIngredientsWereEncountered><Ingredients><entries size=\"1\"><entry>" +
            "<Type>ITEM_PROTOTYPE</Type><Item>2701</Item><Count>3</Count></entry></entries></Ingredients></object>");
    }

    // Fibres picked up teach the cord made of them (9711) on a wheel (9710) whose learn list names that same cord: the
    // player knows it.
    [Fact]
    public void FibresTeachTheCordThatItsOwnWorkstationTeachesToo()
    {
        InPlayWith(player =>
        {
            player.AddItem(Proto(2701), 3, InventoryChangeCause.CRAFT, true);
            g.LocalState.ProcessPendingMessages(); // the master's updates reach their listeners

            Assert.True(player.KnowHow.KnowsRecipe(g.DB.GetRecipe(new AssetID(9711))));
        }, "Workstations/InventoryCommandWheel", "<object type=\"ylands.Workstation\"><ID>9710</ID><Name>TEST WHEEL</Name>" +
            "<RecipesToLearnIfEncounteredRecipeUsingThisWorkstation><entries size=\"1\"><entry>9711</entry></entries></RecipesToLearnIfEncounteredRecipeUsingThisWorkstation></object>",
            "Recipes/InventoryCommandCord", "<object type=\"ylands.Recipe\"><ID>9711</ID><ItemProduct><Item>2744</Item><Count>1</Count></ItemProduct>" +
            "<LearnIfAllIngredientsWereEncountered>true</LearnIfAllIngredientsWereEncountered><Workstations><entries size=\"1\"><entry><Workstation>9710</Workstation>" +
            "<Upgrades><entries size=\"0\"></entries></Upgrades></entry></entries></Workstations><Ingredients><entries size=\"1\"><entry>" +
            "<Type>ITEM_PROTOTYPE</Type><Item>2701</Item><Count>2</Count></entry></entries></Ingredients></object>");
    }

    // A fibre placed from the hand is taken back (the placing key's take-back) within its window: it leaves the world
    // and returns to the inventory.
    [Fact]
    public void TakebackReturnsTheFibreJustPlacedToTheInventory()
    {
        ControlCommandTests.InPlay(player =>
        {
            g.LocalState.ChangeLocalPlayer(player);
            var fibres = player.AddItem(Proto(2701), 3, InventoryChangeCause.CRAFT, true);
            CmdPlace.Fire(PlacingMode.Grid, fibres, 1, new Vector3(1, 0, 1), Quaternion.identity, null);
            Send(player);
            var placed = player.World.GetEntity(player._takeback.EntityUid);
            Assert.Equal(2, fibres.Count);
            EngineLoop.Step(1f);

            Entity found;
            Assert.Equal(CmdTakeback.RC.OK, CmdTakeback.CanTakeback(player, out found, 0));
            CmdTakeback.Fire();
            Send(player);

            Assert.Null(placed.World);
            Assert.Equal(3, player.Inventory.CountStacks(Proto(2701)));
        });
    }
}
