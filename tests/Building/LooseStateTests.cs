/*
 * Places the shipped wall twice with CmdPlace inside ItemCommandTests.InPlay. The first wall,
 * still holding its LooseStateModule, is removed by a 5-point hit, and its three fibres go to the
 * builder's inventory. The second wall waits 125 one-second steps, which take the module away. The
 * same hit then only lowers its HP, and no more fibres arrive.
 */
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class LooseStateTests
{
    [Fact]
    public void APlacedWallIsReclaimedWithItsIngredientsByAHitUntilItsLooseTimeRunsOut()
    {
        // The shipped wall (2813), crafted from three fibres (2701), and player (3).
        string definitions = DefinitionsTests.NewDefinitions();
        ItemCommandTests.InPlay(definitions, builder =>
        {
            var fibre = g.DB.GetItem(new AssetID(2701));

            var first = CmdPlace.Place(PlacingMode.Free, CmdPlace.PlaceSourceType.EntityVariantId, 2813, 0, 1, new Vector3(2, 1, 2), Quaternion.identity, null);
            Assert.NotNull(first.GetModule<LooseStateModule>());
            first.UReceiveDamage(5f, builder, DamageCause.HIT_BY_ACTOR, DamageType.Crushing);
            Assert.Null(first.World);
            Assert.Equal(3, builder.Inventory.CountStacks(fibre));

            var second = CmdPlace.Place(PlacingMode.Free, CmdPlace.PlaceSourceType.EntityVariantId, 2813, 0, 1, new Vector3(4, 1, 2), Quaternion.identity, null);
            // 125 steps of one second each run the world past the wall's loose time.
            for (int i = 0; i < 125; i++)
                EngineLoop.Step(1f);
            Assert.Null(second.GetModule<LooseStateModule>());
            second.UReceiveDamage(5f, builder, DamageCause.HIT_BY_ACTOR, DamageType.Crushing);
            // The hit now damages the wall instead of reclaiming it: HP drops to 95, and the fibre
            // count stays at the 3 from the first wall.
            Assert.Equal(95, second.HP);
            Assert.Equal(3, builder.Inventory.CountStacks(fibre));
        });
    }
}
