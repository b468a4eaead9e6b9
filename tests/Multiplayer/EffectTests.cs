/*
 * Plays a sparks effect at one point on the master, then replays it as a client would, from its
 * event written to a packet and read back. After each step it counts the particle objects at that
 * point.
 */
using System;
using System.Linq;
using System.Reflection;
using UdpKit;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class EffectTests
{
    static GameObject[] SparksAt(Vector3 position)
    {
        return UnityEngine.Object.FindObjectsOfType<ParticleSystem>().Select(p => p.gameObject)
            .Where(go => go.name.StartsWith("SPARKS") && go.transform.position == position).ToArray();
    }

    [Fact]
    public void AnEffectPlaysOnTheMasterAndTheClientsPlayTheSameOneFromTheWire()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        // A prefab made on demand under a test path, so no asset is needed: a GameObject named
        // SPARKS with a particle system, which is what SparksAt looks for.
        Resources.RegisterPrefab("EffectTests/SPARKS", () => { var go = new GameObject("SPARKS"); go.AddComponent<ParticleSystem>(); return go; });
        var loop = HeatTests.StartWorld(definitions);
        var manager = new GameObject("ParticleEffects").AddComponent<ParticleEffectManager>();
        try
        {
            var effect = new EffectData { Position = new Vector3(3, 1, 3), ParticlePrefab = g.DB.PrefabDb.AddResourcePrefab("EffectTests/SPARKS", false), ParticleScale = 1f };
            EffectUtility.PlayAndReplicateEffect(effect);
            Assert.Single(SparksAt(new Vector3(3, 1, 3)));

            // What the clients receive: the effect's event, written to the wire and read back.
            var eventType = typeof(EffectUtility).GetNestedType("EvtPlayEffect", BindingFlags.NonPublic);
            var sent = (GlobalUnreliableEvent)Activator.CreateInstance(eventType);
            eventType.GetField("Effect").SetValue(sent, effect);
            var packet = new UdpPacket();
            sent.Write(packet);
            // Rewound so that Read starts at the first byte Write put in.
            packet.Position = 0;
            var received = (GlobalUnreliableEvent)Activator.CreateInstance(eventType);
            received.Read(packet);
            received.Execute(g.World);
            // The master's instance is still there, so the copy from the wire makes two.
            Assert.Equal(2, SparksAt(new Vector3(3, 1, 3)).Length);
        }
        finally
        {
            // Every sparks object at the point, both the master's and the replayed one, is
            // destroyed before the world stops.
            foreach (var go in SparksAt(new Vector3(3, 1, 3)))
                UnityEngine.Object.DestroyImmediate(go);
            UnityEngine.Object.DestroyImmediate(manager.gameObject);
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
