using System;
using System.Collections.Generic;
using System.Reflection;
using UdpKit;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;
using ylands;
using ylands.mp;

[Collection("Engine")]
public class HitFlashTests
{
    // A client learns that its player hit a barrel (the master's hit event read from the wire): its world reports the
    // damage and the hit flash (joined as StartUp joins it) dims the barrel's highlight and brings it back.
    [Fact]
    public void ClientFlashesTheBarrelItsPlayerHit()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        var loop = HeatTests.StartWorld(definitions);
        // The highlight's start-up hook, as the start runs it.
        typeof(EntityHighlight).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        try
        {
            var barrel = EntityDamageTests.Place(2809, new Vector3(3, 1, 3));
            var renderer = barrel.Script.GetComponent<MeshRenderer>();
            var material = renderer.sharedMaterial;
            var player = Player.Create(Vector3.zero, Quaternion.identity, new CharacterBodyDescriptor(), "Tester", default(Suid));
            player.AddToWorld(g.World, null);
            g.LocalState = new ClientGameState(g.GameState, new Queue<WorldUpdate>(), new Queue<System.ArraySegment<byte>>(), new Queue<ServerToClientMessage>());
            g.LocalState.ChangeLocalPlayer(player);
            new FlashEntityOnHit(g.World, new GameObject("Combiner").AddComponent<CombinedMeshManager>());
            DamageInstance reported = null;
            g.World.OnEntityDamaged += (entity, damage) => reported = damage;

            // The master's event for the hit, written to the wire and read on the client.
            var sent = new EvtStaticEntityDamageTaken { Damage = new DamageInstance { Damage = 5f, Cause = DamageCause.HIT_BY_ACTOR, Source = player } };
            typeof(EvtStaticEntityDamageTaken).GetField("_entityId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sent, barrel.Uid);
            var packet = new UdpPacket();
            sent.Write(packet);
            byte[] bytes = packet.ToArray();
            var received = new EvtStaticEntityDamageTaken();
            received.Read(new UdpPacket(bytes, bytes.Length));
            // A short frame first: the fade takes its first step at once, by the last frame's length.
            EngineLoop.Step(0.01f);
            received.Execute(g.World);

            Assert.Equal(5f, reported.Damage);
            Assert.Same(player, reported.Source);
            Assert.NotSame(material, renderer.sharedMaterial);
            Assert.InRange(renderer.sharedMaterial.GetFloat("_IBLBrightness"), 0.2f, 0.34f);
            float least = 1f;
            for (int i = 0; i < 10; i++)
            {
                EngineLoop.Step(0.05f);
                least = Mathf.Min(least, renderer.sharedMaterial.GetFloat("_IBLBrightness"));
            }
            Assert.True(least < 0.2f);
            Assert.Equal(0.35f, renderer.sharedMaterial.GetFloat("_IBLBrightness"), 3);
        }
        finally
        {
            g.LocalState = null;
            Object.DestroyImmediate(GameObject.Find("Combiner"));
            HeatTests.StopWorld(loop, definitions);
        }
    }

    // A client learns that its player was hurt by another player's blast (the master's event read from the wire): the
    // damage its player's handlers get names that player as its source.
    [Fact]
    public void ClientLearnsWhoHurtItsPlayer()
    {
        ControlCommandTests.InPlay(player =>
        {
            var other = Player.Create(Vector3.one, Quaternion.identity, new CharacterBodyDescriptor(), "Other", default(Suid));
            other.AddToWorld(g.World, null);
            DamageInstance reported = null;
            player.OnDamageTaken += damage => reported = damage;

            var type = typeof(Player).Assembly.GetType("ylands.EvtPlayerDamageTaken");
            var sent = (UnitScopedUnreliableEvent)Activator.CreateInstance(type);
            type.GetField("Damage").SetValue(sent, new DamageInstance { Damage = 7f, Cause = DamageCause.EXPLOSION, Source = other });
            type.GetField("ResultingHp").SetValue(sent, 93f);
            var packet = new UdpPacket();
            sent.Write(packet);
            byte[] bytes = packet.ToArray();
            var received = (UnitScopedUnreliableEvent)Activator.CreateInstance(type);
            received.Read(new UdpPacket(bytes, bytes.Length));
            received.Execute(player);

            Assert.Equal(7f, reported.Damage);
            Assert.Same(other, reported.Source);
        });
    }
}
