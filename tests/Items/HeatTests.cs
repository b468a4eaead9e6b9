using System.Linq;
using System.Reflection;
using TerrainEngine;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class HeatTests
{
    // A hosted game's world, its definitions loaded, with one yland of the shipped biome area (its heat read by the heat simulation), joined
    // as StartUp.Start joins it: networking started as server, the server given the state and dispatching the world updates, the update loop
    // stepping the world each frame (EngineLoop.Step), an engine with its modification interface, visibility and collision structure
    // (no blocks loaded, a ground of terrain collider under the origin), the simulation started.
    internal static UpdateLoop StartWorld(string definitions)
    {
        DataSource.Reload();
        // The start's layers (its Resources folders kept), and the layers and masks the game sets up once from them.
        Start.Program.Setup(new[] { "-resources:" + string.Join(System.IO.Path.PathSeparator.ToString(), Resources.Folders) });
        typeof(Constants).GetMethod("Initialize", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
            typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var world = new WorldData(new YlandSettings { mGlobalAIDefinitionID = new AssetID(1), mYlandCenters = new[] { new YlandCenter(Vector2.zero) { Biome = new AssetID(1) } } });
        var state = new GameState(new ScenarioSettings(), new ylands.scripts.EditScenarioScripts(), world);
        CGameModeManager.SetMode(new HostGamePlayMode(null, null));
        if (BoltNetwork.isRunning)
            BoltLauncher.Shutdown();
        typeof(ylands.mp.CommonLogic).GetMethod("SetUdpPlatform", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        ylands.mp.CommonLogic.StartSinglePlayer();
        g.GameState = state;
        WorldUpdateDispatcher.CurrentDispatcher = new ServerWorldUpdateDispatcher { Connections = ylands.mp.Server.Instance.Connections };
        ylands.mp.Server.Instance.SetGameState(state);
        var loop = new GameObject("UpdateLoop").AddComponent<UpdateLoop>();
        // The game's clock among the game systems (the animal manager's AI director keeps its hours).
        ((GameObject)Object.Instantiate(Resources.Load("Prefabs/Essentials/GameTimeManager"))).transform.SetParent(loop.transform, false);
        world._SetReplicationCounters(1);
        world.Engine = WorldEngine.Create(new GameObject("WorldEngine"), world.TerrainInfo, new VoxelPalette());
        YlandsWorldEngineExt.SetWorldVisibility(world.Engine, new WorldVisibility(world.Engine, world, true));
        var modifications = world.Engine.RootGameObject.AddComponent<ITerrainModificationInterface>();
        modifications.Initialize(world.Engine, null);
        YlandsWorldEngineExt.SetModificationInterface(world.Engine, modifications);
        world.Engine.SetUserData(typeof(CCollisionStructure), new CCollisionStructure(world, null));
        var ground = new GameObject("Chunk").AddComponent<BoxCollider>();
        ground.size = new Vector3(64, 1, 64);
        ground.gameObject.layer = g.Constant.LayerTerrain;
        ground.transform.SetParent(world.Engine.RootGameObject.transform, false);
        ground.transform.position = new Vector3(0, 0.5f, 0);
        world.StartSimulation();
        return loop;
    }

    internal static void StopWorld(UpdateLoop loop, string definitions)
    {
        foreach (var entity in g.World._entities.Values)
            if (entity.GO != null)
                Object.DestroyImmediate(entity.GO);
        Object.DestroyImmediate(loop.gameObject);
        // The middleware stopped directly: no frame follows to end a stop begun through CommonLogic, whose
        // pending-shutdown flag would stay set for the next session; the next start finishes this one.
        BoltLauncher.Shutdown();
        WorldUpdateDispatcher.CurrentDispatcher = null;
        Object.DestroyImmediate(g.World.Engine.RootGameObject);
        CGameModeManager.SetMode(null);
        g.GameState = null;
        DefinitionsTests.RemoveDefinitions(definitions);
        Commandline.Set(new string[0]);
    }

    [Fact]
    public void MeatBesideAFireTurnsIntoItsProductOnceItHasStayedHotLongEnough()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        var loop = StartWorld(definitions);
        try
        {
            var campfire = g.DB.GetEntity(new AssetID(2711));
            var fire = Entity.Create(campfire, new Vector3(1, 1, 1), Quaternion.identity, campfire.WorldPrefabs[0]);
            g.SpawnStaticEntity(new SpawnJob(fire), true);
            fire.UAssignGO();
            var meat = Item.Create(g.DB.GetItem(new AssetID(2712)), 3).Object;
            meat._SetGlobalPosition(new Vector3(2, 1, 1));
            g.SpawnStaticEntity(new SpawnJob(meat), true);
            meat.UAssignGO();

            for (int i = 0; i < 10; i++)
                EngineLoop.Step(0.1f);
            Assert.NotNull(meat.World);

            for (int i = 0; i < 20; i++)
                EngineLoop.Step(0.1f);
            Assert.Null(meat.World);
            var steak = g.World._entities.Values.Single(e => e != fire).GetModule<Item>();
            Assert.Equal(2713, (int)steak.Prototype.ID);
            Assert.Equal(3, steak.Count);
            Assert.Equal(new Vector3(2, 1, 1), steak.Object.Position);
        }
        finally
        {
            StopWorld(loop, definitions);
        }
    }
}
