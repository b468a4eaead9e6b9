using System.Linq;
using System.Reflection;
using UnityEngine;
using ylands;
using ylands.mp;
using ylands.persistence;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class TamingTests
{
    // Feeding the shipped horse up to its taming level makes the feeder its master, asks the feeder to name it, and tells
    // the clients how much the horse trusts the feeder now. A feed of its food (berries, of its edible class FOOD and no
    // treat) takes one berry and raises its trust by its base food modifier (ActFeedAnimal): one feed tames it.
    [Fact]
    public void FeedingAHorseToItsTamingLevelMakesTheFeederItsMasterAndAsksForAName()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            var world = g.World;
            var feeder = Player.Create(Vector3.zero, Quaternion.identity, new CharacterBodyDescriptor(), "Feeder", default(Suid));
            feeder.AddToWorld(world, null);
            var queue = BlueprintTests.ServeOneClient(feeder).WorldUpdates;
            typeof(QueryUserInput).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var prototype = g.DB.GetEntity(new AssetID(8803));
            var horse = (Animal)Entity.Create(prototype, Vector3.one, Quaternion.identity, prototype.WorldPrefabs[0]);
            horse.AddToWorld(world, null);
            horse.UAssignGO();
            feeder.UAssignGO();
            var berries = feeder.AddItem(g.DB.GetItem(new AssetID(801)), 2, InventoryChangeCause.CRAFT, true);
            feeder.SetActiveItem(berries);
            int feed = horse.Prototype.Behaviour.Domestication.BaseFoodDomesticationModifier;

            // The feed action (the interact key offers it), as the master runs it: it takes one berry from the hand and feeds.
            EngineLoop.Step(0.1f); // the player can act once the clock has run
            CmdInteract.Fire(horse, g.DB.GetAction(new AssetID(8817)));
            var current = typeof(PlayerController).GetField("_currentLocalCommand", BindingFlags.Static | BindingFlags.NonPublic);
            var command = (IControlCommand)current.GetValue(null);
            current.SetValue(null, null);
            command.ExecuteMaster(feeder);

            Assert.Equal(1, berries.Count);
            Assert.Equal(feeder.Uid, horse.MasterPlayerID);
            Assert.Equal(horse.Uid, queue.OfType<SetHorseNameQuery>().Single().UidPayload);
            var sent = new BinarySerializer();
            queue.OfType<WuHorseSetDomesticationLevel>().Last().Write(sent);
            var received = (WuHorseSetDomesticationLevel)Message.Read(new BinaryDeserializer(sent.Bytes, 0));
            Assert.Equal((horse.Uid, feeder.Uid, feed), (received._entityId, received.FeedingPlayer, received.ModifierValue));
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
