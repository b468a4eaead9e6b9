using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using ylands;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class LockTests
{
    // Locking a blank chest with a blank key pairs them: a new cylinder id, shared by both and synced to the
    // clients, and the key's holder is asked to name the key.
    [Fact]
    public void BlankKeyLockingABlankChestPairsThemAndAsksItsHolderToNameTheKey()
    {
        string definitions = ChargeItemTests.Define(
            (140, "LOCKEDCHEST", new[] {
                "<entry><object type=\"ylands.ContainerFacet\"><SlotCount>4</SlotCount><Tags><entries size=\"0\"></entries></Tags></object></entry>",
                "<entry><object type=\"ylands.LockFacet\"></object></entry>" }),
            (141, "KEY", new[] { ChargeItemTests.Item, "<entry><object type=\"ylands.KeyFacet\"></object></entry>" }));
        var player = new Player();
        var queue = BlueprintTests.ServeOneClient(player).WorldUpdates;
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            typeof(QueryUserInput).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var chestPrototype = g.DB.GetEntity(new AssetID(140));
            var chest = Entity.Create(chestPrototype, Vector3.one, Quaternion.identity, chestPrototype.WorldPrefabs[0]);
            chest.AddToWorld(world, null);
            var key = Item.Create(g.DB.GetItem(new AssetID(141)), 1);
            key.Object.AddToWorld(world, null);
            key.Entity._storage = player; // in the player's hand
            var keyModule = key.Entity.GetModule<KeyModule>();
            queue.Clear();

            // As the lock action does with the player's active key.
            chest.HandleEvent("lock", keyModule);

            var lockModule = chest.GetModule<LockModule>();
            Assert.True(lockModule.IsLocked);
            Assert.NotEqual(0u, lockModule.Key);
            Assert.Equal(lockModule.Key, keyModule.Lock);
            Assert.Equal(key.Uid, queue.OfType<QueryUserInput.TextInputQueryWithYuid>().Single().UidPayload);
            // A client takes the id as used: the next one it would give out comes after it.
            var clientWorld = new WorldData(new YlandSettings());
            BlueprintTests.SendToClient(queue, clientWorld);
            Assert.Equal(lockModule.Key + 1, clientWorld._AllocateLockId());
        }
        finally
        {
            WorldUpdateDispatcher.ClearDispatchers();
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
