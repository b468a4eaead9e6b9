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
        string definitions = ControlCommandTests.LoadDefinitions();
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            var feeder = Player.Create(Vector3.zero, Quaternion.identity, new CharacterBodyDescriptor(), "Feeder", default(Suid));
            feeder.AddToWorld(world, null);
            var queue = BlueprintTests.ServeOneClient(feeder).WorldUpdates;
            typeof(QueryUserInput).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var prototype = g.DB.GetEntity(new AssetID(8803));
            var horse = (Animal)Entity.Create(prototype, Vector3.one, Quaternion.identity, prototype.WorldPrefabs[0]);
            horse.AddToWorld(world, null);
            Assert.True(horse.Prototype.EdibleClasses.Contains(g.DB.GetItem(new AssetID(801)).Class));
            int feed = horse.Prototype.Behaviour.Domestication.BaseFoodDomesticationModifier;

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
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
