using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class BreakdownTests
{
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
                typeof(ControlCommandTests).GetMethod("SendToMaster", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { player });

                Assert.Equal(0, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(232))));
                Assert.Equal(6, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(102))));
            });
        }
        finally
        {
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
