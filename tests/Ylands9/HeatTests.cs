using System.Linq;
using System.Reflection;
using TerrainEngine;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class HeatTests
{
    [Fact]
    public void MeatBesideAFireTurnsIntoItsProductOnceItHasStayedHotLongEnough()
    {
        string definitions = DefinitionsTests.LoadWithEntity(200, "CAMPFIRE",
            "<entry><object type=\"ylands.HeatSourceFacet\"><Temperature>300</Temperature><EffectRadius>3</EffectRadius></object></entry>");
        DefinitionsTests.AddEntity(definitions, 201, "MEAT", "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>10</MaxStackCount></object></entry>");
        DefinitionsTests.AddEntity(definitions, 202, "STEAK", "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>10</MaxStackCount></object></entry>");
        DefinitionsTests.AddDefinition(definitions, "HeatTransitions", "ROAST",
            "<object type=\"ylands.HeatInteraction\"><ID>1</ID><Source>201</Source><Product>202</Product><Time>2</Time><Temperature>100</Temperature></object>");
        DefinitionsTests.AddDefinition(definitions, "GlobalHeatDefinitions", "CLIMATE", "<object type=\"ylands.GlobalHeatDefinition\"><ID>1</ID></object>");
        DefinitionsTests.AddDefinition(definitions, "BiomeAreas", "TEMPERATE",
            "<object type=\"ylands.BiomeArea\"><ID>2</ID><Name>TEMPERATE</Name><SeaBiotope>1</SeaBiotope><DefaultVoxelColors><pairs size=\"0\"></pairs></DefaultVoxelColors>" +
            "<Heat><object type=\"ylands.BiomeHeat\"><GlobalDefinition>1</GlobalDefinition></object></Heat></object>");
        DataSource.Reload();
        typeof(Constants).GetMethod("Initialize", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var world = new WorldData(new YlandSettings { mYlandCenters = new[] { new YlandCenter(Vector2.zero) { Biome = new AssetID(2) } } });
        world.Engine = WorldEngine.Create(new GameObject("Terrain"), TerrainInformation.Instance, new VoxelPalette());
        g.GameState = new GameState(new ScenarioSettings(), new ylands.scripts.EditScenarioScripts(), world);
        CGameModeManager.SetMode(new HostGamePlayMode(null, null));
        var loop = new GameObject("UpdateLoop").AddComponent<UpdateLoop>();
        try
        {
            world.StartSimulation();
            var campfire = g.DB.GetEntity(new AssetID(200));
            var fire = Entity.Create(campfire, new Vector3(1, 1, 1), Quaternion.identity, campfire.WorldPrefabs[0]);
            g.SpawnStaticEntity(new SpawnJob(fire), true);
            fire.UAssignGO();
            var meat = Item.Create(g.DB.GetItem(new AssetID(201)), 3).Object;
            meat._SetGlobalPosition(new Vector3(2, 1, 1));
            g.SpawnStaticEntity(new SpawnJob(meat), true);
            meat.UAssignGO();
            var block = meat.Block;

            for (int i = 0; i < 10; i++)
                EngineLoop.Step(0.1f);
            Assert.NotNull(meat.World);

            for (int i = 0; i < 20; i++)
                EngineLoop.Step(0.1f);
            Assert.Null(meat.World);
            var steak = block._entities.Values.Single(e => e != fire).GetModule<Item>();
            Assert.Equal(202, (int)steak.Prototype.ID);
            Assert.Equal(3, steak.Count);
            Assert.Equal(new Vector3(2, 1, 1), steak.Object.Position);
        }
        finally
        {
            Object.DestroyImmediate(loop.gameObject);
            CGameModeManager.SetMode(null);
            g.GameState = null;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
