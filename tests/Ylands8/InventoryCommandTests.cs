using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;

// The inventory panel's, the chest's, the hotbar's and the item preview's commands, each fired as its panel fires it and
// carried to the master as ControlCommandTests carries them (ControlCommandTests.InPlay: stone 102, rope 103, hat 104,
// chest 105 of four slots).
[Collection("Engine")]
public class InventoryCommandTests
{
    static void Send(Player player)
    {
        typeof(ControlCommandTests).GetMethod("SendToMaster", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { player });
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
            var chestPrototype = g.DB.GetEntity(new AssetID(105));
            var chest = Entity.Create(chestPrototype, Vector3.one, Quaternion.identity, chestPrototype.WorldPrefabs[0]);
            var container = chest.GetModule<ContainerModule>();
            var rope = Item.Create(Proto(103), 2);
            var hat = Item.Create(Proto(104), 1);
            container.Content.MergeOrAddUnchecked(rope, ItemCountChangeCause.Unspecified);
            container.Content.MergeOrAddUnchecked(hat, ItemCountChangeCause.Unspecified);
            chest.AddToWorld(player.World, null);
            container._OpenBy(player);
            var stones = player.AddItem(Proto(102), 7, InventoryChangeCause.CRAFT, true);

            // The whole stack dropped on the rope's slot: they change places.
            Fire("CmdContainerDeposit", container, stones, 0);
            Send(player);
            Assert.Same(stones, container.Content[0]);
            Assert.Same(rope, player.Inventory[0]);

            Fire("CmdContainerSwapSlots", container, 0, 2);
            Send(player);
            Assert.Null(container.Content[0]);
            Assert.Same(stones, container.Content[2]);

            Fire("CmdContainerEquip", container, hat);
            Send(player);
            Assert.Same(hat, player.GetEquippedItem(EquipmentSlot.HEAD));
            Assert.Null(container.Content[1]);

            Fire("CmdContainerUnequipAndDeposit", container, hat, 3);
            Send(player);
            Assert.Null(player.GetEquippedItem(EquipmentSlot.HEAD));
            Assert.Same(hat, container.Content[3]);

            Fire("CmdContainerDestroyEntry", container, hat);
            Send(player);
            Assert.Null(container.Content[3]);
            Assert.Null(hat.World);

            Fire("CmdContainerTakeAll", container);
            Send(player);
            Assert.Equal(0, container.Content.Count);
            Assert.Equal(7, player.Inventory.CountStacks(Proto(102)));

            CmdContainerClose.Fire(container);
            Send(player);
            Assert.False(container.IsOpen);
        });
    }

    [Fact]
    public void HotbarSwapExchangesTwoSlotsAndActivateHoldsTheChosenOne()
    {
        ControlCommandTests.InPlay(player =>
        {
            var rope = player.AddItem(Proto(103), 1, InventoryChangeCause.CRAFT, true);
            var stones = player.AddItem(Proto(102), 2, InventoryChangeCause.CRAFT, true);
            player._hotbarSlots[0] = new HotbarSlotData(rope);
            player._hotbarSlots[1] = new HotbarSlotData(stones);

            // What the hotbar sends when the player drags one slot onto another.
            Fire("CmdHotbarSwap", 0, 1);
            Send(player);
            CmdHotbarActivate.Fire_Slot(1);
            Send(player);

            Assert.Equal(new[] { 1 }, player.FindHotbarIndicesOf(rope));
            Assert.Equal(new[] { 0 }, player.FindHotbarIndicesOf(stones));
            Assert.Equal(1, player.GetActiveHotbarSlotIndex());
        });
    }

    // The item preview's destroy and extract buttons: part of a stack is thrown away; a hat made of two ropes (recipe
    // 9700, its ropes extractable) is taken apart into them.
    [Fact]
    public void DestroyRemovesPartOfTheStackAndExtractTurnsTheHatBackIntoItsRopes()
    {
        string recipes = Path.Combine(Path.GetTempPath(), "Ylands8Extract" + Guid.NewGuid().ToString("N"));
        DefinitionsTests.AddDefinition(recipes, "Recipes", "Ylands8Hat",
            "<object type=\"ylands.Recipe\"><ID>9700</ID><ItemProduct><Item>104</Item><Count>1</Count></ItemProduct>" +
            "<LearnIfAllIngredientsWereEncountered>false</LearnIfAllIngredientsWereEncountered><Ingredients><entries size=\"1\"><entry>" +
            "<Type>ITEM_PROTOTYPE</Type><Item>103</Item><Count>2</Count><Extractable>true</Extractable></entry></entries></Ingredients></object>");
        Resources.Folders.Add(recipes);
        try
        {
            ControlCommandTests.InPlay(player =>
            {
                var stones = player.AddItem(Proto(102), 7, InventoryChangeCause.CRAFT, true);
                var hat = player.AddItem(Proto(104), 1, InventoryChangeCause.CRAFT, true);

                CmdDestroyItem.Fire(stones, 3);
                Send(player);
                HarvestCommandBase<CmdExtractItemIngredients>.Fire(hat, 1);
                Send(player);

                Assert.Equal(4, stones.Count);
                Assert.Equal(0, player.Inventory.CountStacks(Proto(104)));
                Assert.Equal(2, player.Inventory.CountStacks(Proto(103)));
            });
        }
        finally
        {
            Resources.Folders.Remove(recipes);
            Directory.Delete(recipes, true);
        }
    }

    // A stone placed from the hand is taken back (the placing key's take-back) within its window: it leaves the world
    // and returns to the inventory.
    [Fact]
    public void TakebackReturnsTheStoneJustPlacedToTheInventory()
    {
        ControlCommandTests.InPlay(player =>
        {
            g.LocalState.ChangeLocalPlayer(player);
            var stones = player.AddItem(Proto(102), 3, InventoryChangeCause.CRAFT, true);
            CmdPlace.Fire(PlacingMode.Grid, stones, 1, new Vector3(1, 0, 1), Quaternion.identity, null);
            Send(player);
            var placed = player.World.GetEntity(player._takeback.EntityUid);
            Assert.Equal(2, stones.Count);
            EngineLoop.Step(1f);

            Entity found;
            Assert.Equal(CmdTakeback.RC.OK, CmdTakeback.CanTakeback(player, out found, 0));
            CmdTakeback.Fire();
            Send(player);

            Assert.Null(placed.World);
            Assert.Equal(3, player.Inventory.CountStacks(Proto(102)));
        });
    }
}
