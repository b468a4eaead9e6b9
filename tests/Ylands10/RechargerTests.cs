using System.Diagnostics;
using System.Linq;
using UnityEngine;
using ylands;
using Xunit;

[Collection("Engine")]
public class RechargerTests
{
    // A model with one energy socket.
    static GameObject WithPort(GameObject model)
    {
        var socket = new GameObject("Port");
        socket.transform.SetParent(model.transform, false);
        model.AddComponent<EnergyPortScript>().Ports = new[] { socket.transform };
        return model;
    }

    // A charging station powered by a generator gets ready once its cooldown has passed in the world's frames; used,
    // it fills the drained lamp lying in its range and starts its cooldown again.
    [Fact]
    public void PoweredStationGetsReadyAfterItsCooldownAndChargesWhatLiesInRange()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        DefinitionsTests.AddEntity(definitions, 9830, "CHARGERGENERATOR",
            "<entry><object type=\"ylands.Enn_YlandiumGenerator+Designation\"><GeneratedPower>10</GeneratedPower><OutputPortCount>1</OutputPortCount></object></entry>");
        DefinitionsTests.AddEntity(definitions, 9831, "CHARGINGSTATION",
            "<entry><object type=\"ylands.RechargerEnergyModule+Designation\"><PowerThreshold>5</PowerThreshold><CooldownSeconds>1</CooldownSeconds><Range>3</Range></object></entry>");
        DefinitionsTests.AddEntity(definitions, 9832, "CHARGEDLAMP", ChargeItemTests.Item +
            "<entry><object type=\"ylands.RechargeableFacet\"><MaxCharge>100</MaxCharge></object></entry>");
        Resources.RegisterPrefab("Ylands9/CHARGERGENERATOR", () => WithPort(new GameObject("CHARGERGENERATOR", typeof(BoxCollider))));
        // The station's model: its particle effects and the LCD's parts on a root.
        Resources.RegisterPrefab("Ylands9/CHARGINGSTATION", () =>
        {
            var model = new GameObject("CHARGINGSTATION", typeof(BoxCollider));
            foreach (var part in new[] { "ChargingStation_Impulse", "ChargingStation_Ready", "Root/Cylinder", "Root/LCD", "Root/LCDMaxPosition" })
            {
                var parent = part.StartsWith("Root/") ? (model.transform.Find("Root") ?? new GameObject("Root").transform) : model.transform;
                parent.SetParent(model.transform, false);
                var child = new GameObject(part.Substring(part.IndexOf('/') + 1));
                child.transform.SetParent(parent, false);
                if (part.StartsWith("Charging"))
                    child.AddComponent<ParticleSystem>();
            }
            return WithPort(model);
        });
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
            var generator = Place(9830, new Vector3(4, 1, 4)).GetModule<EnergyNetworkNode>();
            var station = Place(9831, new Vector3(1, 1, 1)).GetModule<RechargerEnergyModule>();
            var lamp = Item.Create(g.DB.GetItem(new AssetID(9832)), 1).Object;
            lamp._SetGlobalPosition(new Vector3(2, 1, 1));
            g.SpawnStaticEntity(new SpawnJob(lamp), true);
            lamp.UAssignGO();
            var charge = lamp.GetModule<RechargeableModule>();
            charge.SetCharge(10f);
            WuEnergyConnectPorts.Apply(generator.GetPortFromInOutIndex(true, 0), station.GetPortFromInOutIndex(false, 0));

            for (int i = 0; i < 5; i++)
                EngineLoop.Step(0.1f);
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
        }
        finally
        {
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
