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
        // The shipped chair (2811), made of three fibres (2701).
        string definitions = DefinitionsTests.NewDefinitions();
        InPlay(definitions, player =>
        {
            var chairs = player.AddItem(g.DB.GetItem(new AssetID(2811)), 2, InventoryChangeCause.CRAFT, true);

            CmdBreakdownItem.Fire(chairs, 3);
            ExecuteOnMaster(player);

            Assert.Equal(0, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(2811))));
            Assert.Equal(6, player.Inventory.CountStacks(g.DB.GetItem(new AssetID(2701))));
        });
    }

    [Fact]
    public void AFirearmIsReloadedFromTheAmmoItTakesAndOnlyAsFarAsItsMagazineHolds()
    {
        // The shipped revolver (9500) of six rounds and its 9 mm cartridges (9501).
        string definitions = DefinitionsTests.NewDefinitions();
        InPlay(definitions, player =>
        {
            var pistol = player.AddItem(g.DB.GetItem(new AssetID(9500)), 1, InventoryChangeCause.CRAFT, true);
            var cartridges = player.AddItem(g.DB.GetItem(new AssetID(9501)), 10, InventoryChangeCause.CRAFT, true);
            // Held as a loaded player holds its active hotbar item, with no character to show it.
            player._activeItem = pistol;

            WuReloadGun.Fire(player);

            Assert.Equal(6, pistol.Entity.GetModule<FireArmModule>().LoadedBulletsCount);
            Assert.Equal(4, cartridges.Count);
            Assert.False(player.IsReadyToShoot);
        });
    }
}
