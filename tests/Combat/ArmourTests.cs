using System.Reflection;
using UnityEngine;
using ylands;
using ylands.mp;
using Xunit;

[Collection("Engine")]
public class ArmourTests
{
    // A blast hits all four zones of the body with a quarter each: the shipped helmet worn on the head takes half of its
    // zone's share and the wearer the rest; the zones after the head still reach the wearer whole.
    [Fact]
    public void HelmetTakesItsShareOfABlastOnTheHead()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        var loop = HeatTests.StartWorld(definitions);
        // The play scene's game canvas (a player in play takes no damage while its trial panel is shown).
        var canvas = (GameObject)Object.Instantiate(Resources.Load("Prefabs/GUI/Game Canvas"));
        Player player = null;
        try
        {
            player = Player.Create(new Vector3(2, 1, 2), Quaternion.identity, new CharacterBodyDescriptor(), "Tester", default(Suid));
            player.AddToWorld(g.World, null);
            player.UAssignGO();
            var helmet = player.AddItem(g.DB.GetItem(new AssetID(2710)), 1, InventoryChangeCause.CRAFT, true);
            // The equip command as the master executes it for the player.
            CmdEquip.Fire(helmet, EquipmentSlot.HEAD);
            var current = typeof(PlayerController).GetField("_currentLocalCommand", BindingFlags.Static | BindingFlags.NonPublic);
            var command = (IControlCommand)current.GetValue(null);
            current.SetValue(null, null);
            command.ExecuteMaster(player);
            Assert.Same(helmet, player.GetEquippedItem(EquipmentSlot.HEAD));
            float hp = player.HP;

            player.UReceiveDamage(8f, null, DamageCause.EXPLOSION, DamageType._BEGIN);

            Assert.Equal(hp - 7f, player.HP);
            Assert.Equal(49f, helmet.Entity.HP);
        }
        finally
        {
            Object.DestroyImmediate(canvas);
            if (player?.GO != null)
                Object.DestroyImmediate(player.GO);
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
