/*
 * Defines an entity 101 with a GeneratedPower of 10 and places two of them in a new world. It
 * wires the first one's port to the second's and runs the energy simulation, then checks the power
 * on each port and that both share one network. It then severs that wire and checks that the
 * networks split. The world update dispatcher is swapped for an empty one for the test, and the
 * finally block restores it, clears the game state and removes the definitions.
 */
using UnityEngine;
using Xunit;
using ylands;
using ylands.scripts;

[Collection("Engine")]
public class EnergyTests
{
    [Fact]
    public void WiringTwoInvertersJoinsTheirNetworksAndSettlesTheFlowAndCuttingTheWireSplitsThem()
    {
        // The entry's object is the Designation nested in Enn_Not; its GeneratedPower of 10 is the
        // figure the power assertions below expect.
        string definitions = DefinitionsTests.LoadWithEntity(101, "INVERTER",
            "<entry><object type=\"ylands.Enn_Not+Designation\"><GeneratedPower>10</GeneratedPower></object></entry>");
        // The current dispatcher is kept here so that the finally block can put it back.
        var dispatcher = WorldUpdateDispatcher.CurrentDispatcher;
        WorldUpdateDispatcher.CurrentDispatcher = EmptyWorldUpdateDispatcher.Instance;
        try
        {
            var inverter = g.DB.GetEntity(new AssetID(101));
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            var first = Entity.Create(inverter, Vector3.zero, Quaternion.identity, inverter.WorldPrefabs[0]);
            var second = Entity.Create(inverter, Vector3.one, Quaternion.identity, inverter.WorldPrefabs[0]);
            first.AddToWorld(world, null);
            second.AddToWorld(world, null);
            var source = first.GetModule<Enn_Not>();
            var target = second.GetModule<Enn_Not>();

            // The source's port 0 with true is joined to the target's port 0 with false; nothing
            // flows until Simulate runs.
            WuEnergyConnectPorts.Apply(source.GetPortFromInOutIndex(true, 0), target.GetPortFromInOutIndex(false, 0));
            world._energySimulation.Simulate();
            // Joined, the source's true-side port carries its 10, the target's carries 0, and the
            // target reports the 10 as used.
            Assert.Equal(10f, source.GetPortFromInOutIndex(true, 0).Power);
            Assert.Equal(0f, target.GetPortFromInOutIndex(true, 0).Power);
            Assert.Equal(10f, target.EnergyUsed);
            Assert.Same(source.Network, target.Network);

            // The wire is cut from the target's false side; after the next Simulate each entity
            // has its own network, and the target's true-side port carries 10 again.
            EnergyNetwork.SeverPortConnection(target.GetPortFromInOutIndex(false, 0));
            world._energySimulation.Simulate();
            Assert.NotSame(source.Network, target.Network);
            Assert.Equal(10f, target.GetPortFromInOutIndex(true, 0).Power);
        }
        finally
        {
            WorldUpdateDispatcher.CurrentDispatcher = dispatcher;
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
