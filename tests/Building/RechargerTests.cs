using UnityEngine;
using ylands;
using Xunit;

[Collection("Engine")]
public class RechargerTests
{
    // A charging station powered by a generator gets ready once its cooldown has passed in the world's frames; used,
    // it fills the drained lamp lying in its range and starts its cooldown again.
    [Fact]
    public void PoweredStationGetsReadyAfterItsCooldownAndChargesWhatLiesInRange()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            Entity Place(int id, Vector3 at)
            {
                var prototype = g.DB.GetEntity(new AssetID(id));
                var entity = Entity.Create(prototype, at, Quaternion.identity, prototype.WorldPrefabs[0]);
                g.SpawnStaticEntity(new SpawnJob(entity), true);
                entity.UAssignGO();
                return entity;
            }
            var generator = Place(2800, new Vector3(4, 1, 4)).GetModule<EnergyNetworkNode>();
            var station = Place(2801, new Vector3(1, 1, 1)).GetModule<RechargerEnergyModule>();
            var lamp = Item.Create(g.DB.GetItem(new AssetID(2802)), 1).Object;
            lamp._SetGlobalPosition(new Vector3(2, 1, 1));
            g.SpawnStaticEntity(new SpawnJob(lamp), true);
            lamp.UAssignGO();
            var charge = lamp.GetModule<RechargeableModule>();
            charge.SetCharge(10f);
            WuEnergyConnectPorts.Apply(generator.GetPortFromInOutIndex(true, 0), station.GetPortFromInOutIndex(false, 0));
            // A station still unplaced (no GO) settles too; what the frames log (a wire's beam, the stations) throws nothing.
            Item.Create(g.DB.GetItem(new AssetID(2801)), 1).Object.AddToWorld(g.World, null);
            var output = System.Console.Out;
            var log = new System.IO.StringWriter();
            System.Console.SetOut(log);
            try
            {
                for (int i = 0; i < 5; i++)
                    EngineLoop.Step(0.1f);
            }
            finally { System.Console.SetOut(output); }
            Assert.DoesNotContain("Exception", log.ToString());
            Assert.True(station.IsON);
            Assert.False(station.IsReadyToUse);
            for (int i = 0; i < 40 && !station.IsReadyToUse; i++)
                EngineLoop.Step(0.1f);
            Assert.True(station.IsReadyToUse);

            // The player uses the ready station (its action on the master).
            var use = station.SelectAction(null);
            use.ChangeWorldState(new ActionExecution(new Player(), new ActionUse { Prototype = use }, new ActionTarget(station.Entity), 0, ActionExecutionMode.Master));
            EngineLoop.Step(0.1f);

            Assert.Equal(100f, charge.CurrentCharge);
            Assert.False(station.IsReadyToUse);

            // Ready again and then cut off from the generator, the station is no longer ready: it cools down anew once
            // powered again.
            for (int i = 0; i < 40 && !station.IsReadyToUse; i++)
                EngineLoop.Step(0.1f);
            Assert.True(station.IsReadyToUse);
            EnergyNetwork.SeverPortConnection(station.GetPortFromInOutIndex(false, 0));
            EngineLoop.Step(0.1f);
            Assert.False(station.IsON);
            Assert.False(station.IsReadyToUse);
            Assert.Null(station.SelectAction(null));
        }
        finally
        {
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
