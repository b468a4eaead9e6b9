/*
 * Checks how a three-slot item array takes stacks of an item whose test definition caps a stack at
 * 10. The stacks are added as 4, 3 and 5, and each first enters a world.
 */
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class InventoryTests
{
    [Fact]
    public void ItemsAddedToAnInventoryStackUpToTheirLimitThenTakeTheNextSlot()
    {
        string definitions = DefinitionsTests.LoadWithEntity(102, "STONE",
            "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>10</MaxStackCount></object></entry>");
        var dispatcher = WorldUpdateDispatcher.CurrentDispatcher;
        WorldUpdateDispatcher.CurrentDispatcher = EmptyWorldUpdateDispatcher.Instance;
        try
        {
            var stone = g.DB.GetItem(new AssetID(102));
            var world = new WorldData(new YlandSettings());
            var inventory = new ItemArrayWrapper(new Item[3]);
            int Add(int count)
            {
                var stack = Item.Create(stone, count);
                stack.Object.AddToWorld(world, null);
                return inventory.MergeOrAddUnchecked(stack, ItemCountChangeCause.Unspecified);
            }

            Assert.Equal(0, Add(4));
            // The 3 merge into slot 0 (4 + 3 = 7), which is reported as the complement of that
            // slot's index rather than the index itself.
            Assert.Equal(~0, Add(3));
            // 7 + 5 would pass the limit of 10, so the whole stack of 5 takes slot 1 and slot 0
            // keeps 7.
            Assert.Equal(1, Add(5));

            Assert.Equal(7, inventory.Slots[0].Count);
            Assert.Equal(12, inventory.CountStacks(stone));
            Assert.Equal(2, inventory.Count);
        }
        finally
        {
            WorldUpdateDispatcher.CurrentDispatcher = dispatcher;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
