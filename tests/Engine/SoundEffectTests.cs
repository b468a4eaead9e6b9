/*
 * Puts a clip of its own in the master mixer's equip slot and equips an item on the local player
 * through CmdEquip. It then finds the one AudioSource holding that clip and checks that it plays,
 * is fully 2D (spatialBlend 0) and outputs to the mixer's GUI group.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class SoundEffectTests
{
    // The sound-effect manager answers the player's equipping a helmet with the mixer's equip sound, played flat through
    // the mixer's GUI group.
    [Fact]
    public void EquippingPlaysTheMixersEquipSoundThroughItsGuiGroup()
    {
        var mixer = AudioTests.MasterMixer();
        // One second of mono audio at 44100 Hz. A fresh clip means the Single search below can
        // match only the source the manager made for this equip.
        mixer.m_GUIEquipChanged = AudioClip.Create("equip", 44100, 1, 44100, false);
        CSFXManager sfx = null;
        try
        {
            ControlCommandTests.InPlay(player =>
            {
                // The local player is set before the manager exists, and one step runs between
                // creating the manager and equipping.
                g.LocalState.ChangeLocalPlayer(player);
                sfx = new GameObject("SFXManager").AddComponent<CSFXManager>();
                EngineLoop.Step(0.02f);
                var helmet = player.AddItem(g.DB.GetItem(new AssetID(2710)), 1, InventoryChangeCause.CRAFT, true);

                CmdEquip.Fire(helmet, EquipmentSlot.HEAD);
                // The audio sources are searched only after the equip command has been sent on to
                // the master.
                ControlCommandTests.SendToMaster(player);

                var played = Object.FindObjectsOfType<AudioSource>().Single(source => source.clip == mixer.m_GUIEquipChanged);
                Assert.True(played.isPlaying);
                Assert.Equal(0f, played.spatialBlend);
                Assert.Same(mixer.GroupGUI, played.outputAudioMixerGroup);
                Object.DestroyImmediate(played.gameObject);
            });
        }
        finally
        {
            if (sfx != null) Object.DestroyImmediate(sfx.gameObject);
            Object.DestroyImmediate(mixer.gameObject);
            // Later tests in the collection don't see the subscribers left from this play session.
            WorldUpdateSubscription.ClearAllSubscribers();
        }
    }
}
