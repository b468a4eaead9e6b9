using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class ItemCommandTests
{
    // The command the local player fired this frame, executed by the master for that player.
    static void ExecuteOnMaster(Player player)
    {
        var field = typeof(ylands.mp.PlayerController).GetField("_currentLocalCommand", BindingFlags.Static | BindingFlags.NonPublic);
        var command = (IControlCommand)field.GetValue(null);
        field.SetValue(null, null);
        command.Issuer = player;
        command.ExecuteMaster(player);
    }

    // Runs the body with a player (the shipped one) in the hosted test world, with the given definitions loaded.
    internal static void InPlay(string definitions, System.Action<Player> body)
    {
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            var player = Player.Create(Vector3.zero, Quaternion.identity, new CharacterBodyDescriptor(), "Tester", default(Suid));
            player.AddToWorld(g.World, null);
            body(player);
        }
        finally
        {
            HeatTests.StopWorld(loop, definitions);
        }
    }

    [Fact]
    public void BreakingChairsDownOnTheMasterGivesTheirPartsAndStopsWhenTheyRunOut()
    {
        // A chair item (232) made of three pieces of gravel (237).
        string definitions = DefinitionsTests.NewDefinitions();
        DefinitionsTests.AddEntity(definitions, 237, "GRAVEL", "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>10</MaxStackCount></object></entry>");
        DefinitionsTests.AddEntity(definitions, 232, "CHAIR", "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>5</MaxStackCount></object></entry>",
            "<SourceElements><entries size=\"1\"><entry><Item>237</Item><Count>3</Count></entry></entries></SourceElements>");
        InPlay(definitions, player =>
        {
            var chairs = player.AddItem(g.DB.GetItem(new AssetID(232)), 2, InventoryChangeCause.CRAFT, true);

            CmdBreakdownItem.Fire(chairs, 3);
            ExecuteOnMaster(player);

            Assert.Equal(0, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(232))));
            Assert.Equal(6, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(237))));
        });
    }

    [Fact]
    public void AFirearmIsReloadedFromTheAmmoItTakesAndOnlyAsFarAsItsMagazineHolds()
    {
        // A pistol (238) of six rounds and its 9 mm cartridges (239).
        string definitions = DefinitionsTests.NewDefinitions();
        DefinitionsTests.AddEntity(definitions, 238, "PISTOL", "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>1</MaxStackCount></object></entry>" +
            "<entry><object type=\"ylands.FirearmFacet\"><MagazineSize>6</MagazineSize><AmmoType>Ammo9mm</AmmoType><ItemAnimation></ItemAnimation></object></entry>");
        DefinitionsTests.AddEntity(definitions, 239, "CARTRIDGE", "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>50</MaxStackCount></object></entry>" +
            "<entry><object type=\"ylands.AmmoFacet\"><TypeOfAmmo>Ammo9mm</TypeOfAmmo></object></entry>");
        InPlay(definitions, player =>
        {
            var pistol = player.AddItem(g.DB.GetItem(new AssetID(238)), 1, InventoryChangeCause.CRAFT, true);
            var cartridges = player.AddItem(g.DB.GetItem(new AssetID(239)), 10, InventoryChangeCause.CRAFT, true);
            // Held as a loaded player holds its active hotbar item, with no character to show it.
            player._activeItem = pistol;

            WuReloadGun.Fire(player);

            Assert.Equal(6, pistol.Entity.GetModule<FireArmModule>().LoadedBulletsCount);
            Assert.Equal(4, cartridges.Count);
            Assert.False(player.IsReadyToShoot);
        });
    }
}
