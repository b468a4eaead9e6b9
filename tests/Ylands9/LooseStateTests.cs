using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class LooseStateTests
{
    [Fact]
    public void APlacedWallIsReclaimedWithItsIngredientsByAHitUntilItsLooseTimeRunsOut()
    {
        // A wall (235) crafted from three pebbles (236); the player (3) is shipped.
        string definitions = DefinitionsTests.NewDefinitions();
        DefinitionsTests.AddEntity(definitions, 235, "WALL", "", "<MaxHP>100</MaxHP>");
        DefinitionsTests.AddEntity(definitions, 236, "PEBBLE", "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>10</MaxStackCount></object></entry>");
        DefinitionsTests.AddDefinition(definitions, "Recipes", "WALL", "<object type=\"ylands.Recipe\"><ID>2</ID><EntityProduct>235</EntityProduct>" +
            "<Ingredients><entries size=\"1\"><entry><Type>ITEM_PROTOTYPE</Type><Item>236</Item><Count>3</Count></entry></entries></Ingredients></object>");
        ItemCommandTests.InPlay(definitions, builder =>
        {
            var pebble = g.DB.GetItem(new AssetID(236));

            var first = CmdPlace.Place(PlacingMode.Free, CmdPlace.PlaceSourceType.EntityVariantId, 235, 0, 1, new Vector3(2, 1, 2), Quaternion.identity, null);
            Assert.NotNull(first.GetModule<LooseStateModule>());
            first.UReceiveDamage(5f, builder, DamageCause.HIT_BY_ACTOR, DamageType.Crushing);
            Assert.Null(first.World);
            Assert.Equal(3, builder.Inventory.CountStacks(pebble));

            var second = CmdPlace.Place(PlacingMode.Free, CmdPlace.PlaceSourceType.EntityVariantId, 235, 0, 1, new Vector3(4, 1, 2), Quaternion.identity, null);
            for (int i = 0; i < 125; i++)
                EngineLoop.Step(1f);
            Assert.Null(second.GetModule<LooseStateModule>());
            second.UReceiveDamage(5f, builder, DamageCause.HIT_BY_ACTOR, DamageType.Crushing);
            Assert.Equal(95, second.HP);
            Assert.Equal(3, builder.Inventory.CountStacks(pebble));
        });
    }
}
