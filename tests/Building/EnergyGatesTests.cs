using UnityEngine;
using Xunit;
using ylands;
using ylands.scripts;

[Collection("Engine")]
public class EnergyGatesTests
{
    // A generator of 10 feeds both inputs of an AND gate (5 each); the AND feeds an OR, the OR an XOR, the XOR an
    // inverter. Each gate costs 1 of what passes. Cutting one AND input leaves the AND, OR and XOR dead and the
    // inverter then gives its own power.
    [Fact]
    public void GatesPassPowerByTheirRuleAndTakeTheirCost()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        DataSource.Reload();
        var dispatcher = WorldUpdateDispatcher.CurrentDispatcher;
        WorldUpdateDispatcher.CurrentDispatcher = EmptyWorldUpdateDispatcher.Instance;
        try
        {
            var world = new WorldData(new YlandSettings());
            g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
            // The shipped generator, and, or and xor gates and energy inverter.
            var ids = new[] { 2800, 2804, 2805, 2806, 21 };
            var nodes = new EnergyNetworkNode[5];
            for (int i = 0; i < nodes.Length; i++)
            {
                var prototype = g.DB.GetEntity(new AssetID(ids[i]));
                var entity = Entity.Create(prototype, new Vector3(i, 0, 0), Quaternion.identity, prototype.WorldPrefabs[0]);
                entity.AddToWorld(world, null);
                nodes[i] = entity.GetModule<EnergyNetworkNode>();
            }
            var (generator, and, or, xor, not) = (nodes[0], nodes[1], nodes[2], nodes[3], nodes[4]);
            WuEnergyConnectPorts.Apply(generator.GetPortFromInOutIndex(true, 0), and.GetPortFromInOutIndex(false, 0));
            WuEnergyConnectPorts.Apply(generator.GetPortFromInOutIndex(true, 1), and.GetPortFromInOutIndex(false, 1));
            WuEnergyConnectPorts.Apply(and.GetPortFromInOutIndex(true, 0), or.GetPortFromInOutIndex(false, 0));
            WuEnergyConnectPorts.Apply(or.GetPortFromInOutIndex(true, 0), xor.GetPortFromInOutIndex(false, 0));
            WuEnergyConnectPorts.Apply(xor.GetPortFromInOutIndex(true, 0), not.GetPortFromInOutIndex(false, 0));
            world._energySimulation.Simulate();

            Assert.Equal(9f, and.GetPortFromInOutIndex(true, 0).Power);
            Assert.Equal(8f, or.GetPortFromInOutIndex(true, 0).Power);
            Assert.Equal(7f, xor.GetPortFromInOutIndex(true, 0).Power);
            Assert.Equal(0f, not.GetPortFromInOutIndex(true, 0).Power);
            Assert.Equal(1f, xor.EnergyUsed);
            // The generator settles first, so it sums what the gates used at the settle before: the AND, reached by
            // both its wires, is counted once.
            world._energySimulation.SettleFlowLater(generator.Network);
            world._energySimulation.Simulate();
            Assert.Equal(10f, generator.EnergyUsed);

            EnergyNetwork.SeverPortConnection(and.GetPortFromInOutIndex(false, 1));
            world._energySimulation.Simulate();

            Assert.Equal(0f, and.GetPortFromInOutIndex(true, 0).Power);
            Assert.Equal(0f, or.GetPortFromInOutIndex(true, 0).Power);
            Assert.Equal(0f, xor.GetPortFromInOutIndex(true, 0).Power);
            Assert.Equal(1f, xor.EnergyNeeded);
            Assert.Equal(10f, not.GetPortFromInOutIndex(true, 0).Power);
        }
        finally
        {
            WorldUpdateDispatcher.CurrentDispatcher = dispatcher;
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
