using System.Linq;
using System.Reflection;
using UnityEngine;
using ylands;
using ylands.persistence;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class TamingTests
{
    // Feeding the shipped horse up to its taming level makes the feeder its master, asks the feeder to name it, and tells
    // the clients how much the horse trusts the feeder now. A feed of its food (berries, of its edible class FOOD and no
    // treat) raises its trust by its base food modifier (ActFeedAnimal): one feed tames it.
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
            feeder.SetActiveItem(feeder.AddItem(g.DB.GetItem(new AssetID(801)), 1, InventoryChangeCause.CRAFT, true));
            int feed = horse.Prototype.Behaviour.Domestication.BaseFoodDomesticationModifier;

            // The feed action takes the berries in hand for the horse (the interact key offers it), then feeds.
            Assert.Equal(ec.SUCCESS, g.DB.GetAction(new AssetID(8817)).CanPerform(feeder, new ActionTarget(horse)));
            WuHorseSetDomesticationLevel.Fire(horse, feeder, feed);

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
