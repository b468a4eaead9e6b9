using System;
using System.Reflection;
using Bolt;
using UdpKit;
using UnityEngine;
using Xunit;
using ylands;
using ylands.mp;
using ylands.net;

[Collection("Engine")]
public class BoltEventTests
{
    // The envelope's properties as the networking stand-in puts them on the wire and reads them into a new
    // envelope of the same kind at the other end.
    static Bolt.Event OverTheWire(Bolt.Event sent)
    {
        var packet = new UdpPacket();
        typeof(NetworkObj).GetMethod("WriteAll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sent, new object[] { packet });
        byte[] bytes = packet.ToArray();
        var received = (Bolt.Event)Activator.CreateInstance(sent.GetType());
        typeof(NetworkObj).GetMethod("ReadAll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(received, new object[] { new UdpPacket(bytes, bytes.Length) });
        return received;
    }

    // The generic global and unit-scoped events carry the game's unreliable events as their payload token, with
    // the token classes that CommonLogic registers when the networking starts.
    [Fact]
    public void GenericEventsCarryTheirPayloadOverTheWire()
    {
        if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
            typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        CommonLogic.StartSinglePlayer();
        try
        {
            BoltGenericGlobalEvent global = BoltGenericGlobalEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.Unreliable);
            global.Payload = new EvtStaticEntityDamageTaken { Damage = new DamageInstance { Damage = 12f, Cause = DamageCause.HIT_BY_ACTOR } };
            DamageInstance damage = ((EvtStaticEntityDamageTaken)((BoltGenericGlobalEvent)OverTheWire(global)).Payload).Damage;
            Assert.Equal(12f, damage.Damage);
            Assert.Equal(DamageCause.HIT_BY_ACTOR, damage.Cause);

            var unit = new BoltGenericUnitScopedEvent { Payload = new EvtShootProjectile { Speed = 30f, Direction = Vector3.forward, Origin = new Vector3(1f, 2f, 3f) } };
            var shot = (EvtShootProjectile)((BoltGenericUnitScopedEvent)OverTheWire(unit)).Payload;
            Assert.Equal(30f, shot.Speed);
            Assert.Equal(Vector3.forward, shot.Direction);
            Assert.Equal(new Vector3(1f, 2f, 3f), shot.Origin);
        }
        finally
        {
            BoltLauncher.Shutdown();
        }
    }
}
