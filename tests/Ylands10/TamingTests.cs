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
    // Feeding a horse up to its taming level makes the feeder its master, asks the feeder to name it, and tells the
    // clients how much the horse trusts the feeder now.
    [Fact]
    public void FeedingAHorseToItsTamingLevelMakesTheFeederItsMasterAndAsksForAName()
    {
        string definitions = ControlCommandTests.LoadDefinitions(
            "InteractiveContexts/_PLAYER.xml", ControlCommandTests.EntityDefinition("PlayerPrototype", 3, "PLAYER"),
            "InteractiveContexts/_HORSE.xml",
            "<object type=\"ylands.AnimalPrototype\"><ID>170</ID><Name>HORSE</Name><Class><entries size=\"0\"></entries></Class>" +
            "<WorldPrefabs><entries size=\"1\"><entry>Ylands8/HORSE</entry></entries></WorldPrefabs>" +
            "<Facets><entries size=\"0\"></entries></Facets><AttackDmg><entries size=\"0\"></entries></AttackDmg>" +
            "<Behaviour><object type=\"ylands.AnimalBehaviourData\"><Domestication><MinimalLevelToTame>50</MinimalLevelToTame></Domestication></object></Behaviour></object>");
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            var feeder = Player.Create(Vector3.zero, Quaternion.identity, new CharacterBodyDescriptor(), "Feeder", default(Suid));
            feeder.AddToWorld(world, null);
            var queue = BlueprintTests.ServeOneClient(feeder).WorldUpdates;
            typeof(QueryUserInput).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var prototype = g.DB.GetEntity(new AssetID(170));
            var horse = (Animal)Entity.Create(prototype, Vector3.one, Quaternion.identity, prototype.WorldPrefabs[0]);
            horse.AddToWorld(world, null);

            WuHorseSetDomesticationLevel.Fire(horse, feeder, 30);
            Assert.Equal(Yuid.Empty, horse.MasterPlayerID);
            WuHorseSetDomesticationLevel.Fire(horse, feeder, 30);

            Assert.Equal(feeder.Uid, horse.MasterPlayerID);
            Assert.Equal(horse.Uid, queue.OfType<SetHorseNameQuery>().Single().UidPayload);
            var sent = new BinarySerializer();
            queue.OfType<WuHorseSetDomesticationLevel>().Last().Write(sent);
            var received = (WuHorseSetDomesticationLevel)Message.Read(new BinaryDeserializer(sent.Bytes, 0));
            Assert.Equal((horse.Uid, feeder.Uid, 30), (received._entityId, received.FeedingPlayer, received.ModifierValue));
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
