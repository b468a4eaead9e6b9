using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class ItemCommandTests
{
    // The fired command carried to the master and its answer back, as the play tests of commands carry it.
    static void SendToMaster(Player player)
    {
        typeof(ControlCommandTests).GetMethod("SendToMaster", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { player });
    }

    [Fact]
    public void BreakingChairsDownOnTheMasterGivesTheirPartsAndStopsWhenTheyRunOut()
    {
        // A chair item (232) made of three stones (the stone, 102, and the player come with the play set-up).
        string definitions = DefinitionsTests.NewDefinitions();
        DefinitionsTests.AddEntity(definitions, 232, "CHAIR", "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>5</MaxStackCount></object></entry>",
            "<SourceElements><entries size=\"1\"><entry><Item>102</Item><Count>3</Count></entry></entries></SourceElements>");
        try
        {
            ControlCommandTests.InPlay(player =>
            {
                var chairs = player.AddItem(g.DB.GetItem(new AssetID(232)), 2, InventoryChangeCause.CRAFT, true);

                CmdBreakdownItem.Fire(chairs, 3);
                SendToMaster(player);

                Assert.Equal(0, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(232))));
                Assert.Equal(6, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(102))));
            });
        }
        finally
        {
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }

    [Fact]
    public void ARechargeableToolIsToppedUpOnTheMasterFromTheFullChargerCarried()
    {
        // A drill (233) holding 100 and a battery (234) that is a full charger of 80.
        string definitions = DefinitionsTests.NewDefinitions();
        DefinitionsTests.AddEntity(definitions, 233, "DRILL",
            "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>1</MaxStackCount></object></entry><entry><object type=\"ylands.RechargeableFacet\"><MaxCharge>100</MaxCharge></object></entry>");
        DefinitionsTests.AddEntity(definitions, 234, "BATTERY",
            "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>1</MaxStackCount></object></entry><entry><object type=\"ylands.RechargeableFacet\"><MaxCharge>80</MaxCharge></object></entry>" +
            "<entry><object type=\"ylands.RechargerFacet\"><IsCharged>true</IsCharged></object></entry>");
        try
        {
            ControlCommandTests.InPlay(player =>
            {
                var drill = player.AddItem(g.DB.GetItem(new AssetID(233)), 1, InventoryChangeCause.CRAFT, true);
                player.AddItem(g.DB.GetItem(new AssetID(234)), 1, InventoryChangeCause.CRAFT, true);
                var charge = drill.Entity.GetModule<RechargeableModule>();
                charge.SetCharge(10);

                CmdChargeItem.Fire(drill);
                SendToMaster(player);

                Assert.Equal(90f, charge.CurrentCharge);
            });
        }
        finally
        {
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
