using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using ylands;
using ylands.persistence;
using Xunit;

[Collection("Engine")]
public class WorldUpdateRoundTripTests
{
    // A distinct value of a plain member type (n tells members apart), or null for an object the client looks up itself.
    static object Sample(Type t, int n)
    {
        if (t == typeof(int)) return 1000 + n;
        if (t == typeof(uint)) return (uint)(2000 + n);
        if (t == typeof(long)) return 3000L + n;
        if (t == typeof(ulong)) return 3000UL + (ulong)n;
        if (t == typeof(short)) return (short)(40 + n);
        if (t == typeof(ushort)) return (ushort)(40 + n);
        if (t == typeof(byte)) return (byte)(50 + n);
        if (t == typeof(float)) return 1.5f + n;
        if (t == typeof(bool)) return true;
        if (t == typeof(string)) return "s" + n;
        if (t == typeof(Vector2)) return new Vector2(n, 5);
        if (t == typeof(Vector3)) return new Vector3(n, 2 * n + 1, 3);
        if (t == typeof(Quaternion)) return new Quaternion(0, 0.6f, 0, 0.8f);
        if (t == typeof(Ray)) return new Ray(new Vector3(n, 1, 2), Vector3.up);
        if (t == typeof(Yuid)) return new Yuid((uint)(700 + n));
        if (t == typeof(AssetID)) return new AssetID(800 + n);
        if (t == typeof(EnergyPortId)) return new EnergyPortId { EntityId = new Yuid((uint)(900 + n)), PortIndex = n };
        if (t.IsEnum) { var values = Enum.GetValues(t); return values.GetValue(values.Length - 1); }
        var element = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        if (element == null || Sample(element, n) == null) return null;
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
        list.Add(Sample(element, n));
        list.Add(Sample(element, n + 1));
        return t.IsArray ? list.GetType().GetMethod("ToArray").Invoke(list, null) : list;
    }

    // The updates whose payload is a game object (an entity, module, blueprint, job, player state, status effect,
    // action) or counted values that go together: their tests write them from the objects they carry.
    static readonly string[] CarryObjects = { "WuProxyBeginAction", "WuSpeechBroadcast", "WuAddStatusEffect", "WuAddUnitStatusEffect",
        "WuClearStatusEffect", "WuClearUnitStatusEffect", "WuBlueprintCreate", "WuBlueprintRefresh", "WuCatapultShot", "WuEntityCreate",
        "WuEntityPropertyChange", "WuRemoveModule", "WuReplicateModule", "WuWorkstationJobStarted" };

    // Each world update the master sends, written to bytes and read back as the client reads its batch: every value it
    // carries arrives as sent (the old count of an item is the client's own, taken before it applies the new one).
    [Fact]
    public void EveryWorldUpdateArrivesWithTheValuesTheMasterSent()
    {
        var updates = typeof(WorldUpdate).Assembly.GetTypes()
            .Where(t => typeof(WorldUpdate).IsAssignableFrom(t) && !t.IsAbstract && t.Name.StartsWith("Wu") && !CarryObjects.Contains(t.Name)).ToList();
        Assert.True(updates.Count > 50);
        // Some write their states through the world's replication contexts.
        g.GameState = new GameState(new ScenarioSettings(), new ylands.scripts.EditScenarioScripts(), new WorldData(new YlandSettings()));
        try
        {
            foreach (var type in updates)
            {
                var sent = (WorldUpdate)Activator.CreateInstance(type, true);
                var members = new List<(string name, Func<object, object> get)>();
                int n = 1;
                for (var t = type; t != typeof(WorldUpdate); t = t.BaseType)
                {
                    const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    foreach (var p in t.GetProperties(all).Where(p => p.GetSetMethod(true) != null && !(type.Name == "WuItemCountChange" && p.Name == "OldCount")))
                        if (Sample(p.PropertyType, n++) is object value) { p.SetValue(sent, value); members.Add((p.Name, p.GetValue)); }
                    foreach (var f in t.GetFields(all).Where(f => !f.IsInitOnly && !f.Name.EndsWith("BackingField")))
                        if (Sample(f.FieldType, n++) is object value) { f.SetValue(sent, value); members.Add((f.Name, f.GetValue)); }
                }
                var bytes = new BinarySerializer();
                sent.Write(bytes);
                var received = Message.Read(new BinaryDeserializer(bytes.Bytes, 0));

                Assert.IsType(type, received);
                foreach (var (name, get) in members)
                {
                    object expected = get(sent), actual = get(received);
                    Assert.True(expected is IEnumerable sequence && !(expected is string)
                        ? sequence.Cast<object>().SequenceEqual(((IEnumerable)actual).Cast<object>()) : Equals(expected, actual),
                        type.Name + "." + name + ": sent " + expected + ", read " + actual);
                }
            }
        }
        finally
        {
            g.GameState = null;
        }
    }

    // A module the master replicates arrives on the client's copy of its entity with its values; one for an entity the
    // client doesn't know is passed over, and the update after it in the batch still reads as sent.
    [Fact]
    public void ReplicatedModuleArrivesOnItsEntityAndOneForAnUnknownEntityIsPassedOver()
    {
        ControlCommandTests.InPlay(player =>
        {
            var sign = new SignPostModule();
            typeof(SignPostModule).GetField("_text", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sign, "Hello");
            var bytes = new BinarySerializer();
            foreach (var uid in new[] { new Yuid(123456), player.Uid })
            {
                var sent = new WuReplicateModule { Module = sign };
                typeof(EntityScopedWorldUpdateBase).GetProperty("_entityId").SetValue(sent, uid);
                sent.Write(bytes);
            }

            var d = new BinaryDeserializer(bytes.Bytes, 0);
            Message.Read(d);
            var received = (WuReplicateModule)Message.Read(d);

            Assert.Equal(0, d.RemainingBytes);
            Assert.Same(player.GetModule<SignPostModule>(), received.Module);
            Assert.Equal("Hello", ((SignPostModule)received.Module).Text);
        });
    }
}
