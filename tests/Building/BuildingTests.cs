using Guid = System.Guid;
using Environment = System.Environment;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;
using ylands.scripts;
using ylands.mp;
using UdpKit;

namespace Game.Tests.Building
{
    // Building jobs in a newly generated yland hosted for play (or opened in the world editor).
    [Collection("Engine")]
    public class BuildingTests
    {
        // The chat's console commands with the developer commands allowed, as the AllowDevCommands setting allows them.
        internal static void WithDevCommands(System.Action body)
        {
            var commands = typeof(ConsoleCommandProcessor).GetField("_command2Processor", BindingFlags.Static | BindingFlags.NonPublic);
            var allowDev = GameConfig.FindOrCreateVariable("AllowDevCommands", false, ConfigVariableFlags.ConsoleEditable);
            allowDev.Value = true;
            commands.SetValue(null, null);
            ConsoleCommandProcessor.LoadProcessors();
            try
            {
                body();
            }
            finally
            {
                allowDev.Value = false;
                commands.SetValue(null, null);
                ConsoleCommandProcessor.LoadProcessors();
            }
        }

        // In the world editor a building block saved as a composite (/bpsave) is loaded back with /bpstart, /bpload and
        // /bpend: a copy of it stands where the active camera's reticle ray meets the terrain.
        [Fact]
        public void BlueprintLoadedFromCompositesStandsWhereTheReticlePointsAtTheTerrain() { Game.Tests.World.WorldJobsTests.CheckEditor("bpload"); }

        internal static void LoadAComposite()
        {
            string name = "BuildingTest" + Guid.NewGuid().ToString("N");
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Ylands", "Composites", name + ".bytes");
            WithDevCommands(() =>
            {
                try
                {
                    var block = Item.Create(g.DB.GetItem(new AssetID(20)), 1).Object;
                    block._SetGlobalPosition(g.Player.Position + new Vector3(2, 0, 0));
                    g.SpawnStaticEntity(new SpawnJob(block), true);
                    block.UAssignGO();
                    typeof(GenesysEditor).GetMethod("SetSelection", BindingFlags.Instance | BindingFlags.NonPublic, null,
                        new[] { typeof(IEditorObject), typeof(bool) }, null).Invoke(g.Editor, new object[] { block, true });
                    ConsoleCommandProcessor.Process("/bpsave " + name);

                    RaycastHit hit;
                    Assert.True(Physics.Raycast(CGameModeManager.Instance.GetScreenRayFromReticle(), out hit, float.MaxValue, g.Constant.LayerTerrainMask));
                    ConsoleCommandProcessor.Process("/bpstart");
                    ConsoleCommandProcessor.Process("/bpload " + name);
                    ConsoleCommandProcessor.Process("/bpend");

                    var blocks = g.World._entities.Values.Where(e => e.Prototype.ID == new AssetID(20)).ToList();
                    Assert.Equal(2, blocks.Count);
                    var copy = blocks.Single(e => e != block);
                    Assert.True(new Vector2(copy.Position.x - hit.point.x, copy.Position.z - hit.point.z).magnitude < 1f);
                }
                finally
                {
                    File.Delete(file);
                }
            });
        }

        // The command the player's wire tool fires, carried to the master as bytes and executed there for the player.
        static CmdEnergyConnectPorts.RC ExecuteOnMaster(IControlCommand received, Player player, ServerToClientConnection connection)
        {
            var current = typeof(PlayerController).GetField("_currentLocalCommand", BindingFlags.Static | BindingFlags.NonPublic);
            var packet = new UdpPacket();
            ((IControlCommand)current.GetValue(null)).Write(packet);
            current.SetValue(null, null);
            packet.Position = 0;
            received.Read(packet);
            received.IssuingConnection = connection;
            received.ExecuteMaster(player);
            var sent = connection.WorldUpdates;
            var connect = sent.OfType<CmdEnergyConnectPorts.Response>().LastOrDefault();
            var sever = sent.OfType<CmdEnergySeverConnection.Response>().LastOrDefault();
            sent.Clear();
            return connect != null ? connect.Result : (CmdEnergyConnectPorts.RC)(int)sever.Result;
        }

        // A player wires an inverter's output to another's input: the master joins their networks and answers OK; a
        // second wire to the taken input is refused as already connected; cutting the wire splits the networks again.
        [Fact]
        public void WireCommandsJoinAndSplitTheNetworksOnTheMaster()
        {
            string definitions = DefinitionsTests.NewDefinitions();
            // The settings the definitions read, as the game's start sets them up once.
            if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
                typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            var loop = HeatTests.StartWorld(definitions);
            var player = new Player();
            var connection = BlueprintTests.ServeOneClient(player);
            try
            {
                var inverter = g.DB.GetEntity(new AssetID(21));
                var nodes = new[] { Vector3.zero, new Vector3(2, 0, 0), new Vector3(4, 0, 0) }.Select(at =>
                {
                    var e = Entity.Create(inverter, at, Quaternion.identity, inverter.WorldPrefabs[0]);
                    g.SpawnStaticEntity(new SpawnJob(e), true);
                    e.UAssignGO();
                    return e.GetModule<Enn_Not>();
                }).ToArray();

                CmdEnergyConnectPorts.Fire(nodes[0].GetPortFromInOutIndex(true, 0), nodes[1].GetPortFromInOutIndex(false, 0));
                Assert.Equal(CmdEnergyConnectPorts.RC.OK, ExecuteOnMaster(new CmdEnergyConnectPorts(), player, connection));
                Assert.Same(nodes[0].Network, nodes[1].Network);

                CmdEnergyConnectPorts.Fire(nodes[2].GetPortFromInOutIndex(true, 0), nodes[1].GetPortFromInOutIndex(false, 0));
                Assert.Equal(CmdEnergyConnectPorts.RC.ALREADY_CONNECTED, ExecuteOnMaster(new CmdEnergyConnectPorts(), player, connection));
                Assert.NotSame(nodes[2].Network, nodes[1].Network);

                CmdEnergySeverConnection.Fire(nodes[1].GetPortFromInOutIndex(false, 0));
                Assert.Equal(0, (int)ExecuteOnMaster(new CmdEnergySeverConnection(), player, connection));
                Assert.NotSame(nodes[0].Network, nodes[1].Network);
            }
            finally
            {
                WorldUpdateDispatcher.ClearDispatchers();
                HeatTests.StopWorld(loop, definitions);
            }
        }

        // The play scene's frames until the simulation runs (it starts once the loading screen has been shown two seconds).
        static void UntilSimulating()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!g.World.bSimulating && clock.Elapsed.TotalSeconds < 600)
            {
                EngineLoop.Step(0.1f);
                System.Threading.Thread.Sleep(10);
            }
        }

        // The ground's volume in the voxels around one.
        static float GroundAround(TerrainEngine.TerrainBlock block, VectorI3 voxel)
        {
            float sum = 0f;
            for (int x = -1; x <= 1; x++)
                for (int y = -2; y <= 0; y++)
                    for (int z = -1; z <= 1; z++)
                        sum += block.GetFloat(voxel.x + x, voxel.y + y, voxel.z + z, true);
            return sum;
        }

        // A player holding the shipped terraformer set to remove a sphere aims at the ground beside them: the stroke the
        // terraformer action makes of the aimed spot (YUltraTerraformAction.ChangeWorldState) goes through the world engine's
        // modification interface and the ground there is dug away (in the hosted game that HostedGameTests shares).
        [Fact]
        public void TerraformerStrokeRemovesTheGroundWhereThePlayerAims() { HostedGameTests.Check("remove"); }

        internal static void RemovingStroke()
        {
            UntilSimulating();
            Player player = g.Player;
            var item = player.AddItem(g.DB.GetItem(new AssetID(22)), 1, InventoryChangeCause.LOOT_MANUAL, true);
            var terraformer = item.GetUltraTerraformer();
            terraformer.MorphMode = UltraTerraformingContext.Mode.RemoveVolume;
            terraformer.MorphShape = UltraTerraformingContext.Shape.Sphere;
            terraformer.MorphSize = 2f;
            player.SetActiveItem(item);

            var instigator = new PlayerTerraformerInstigator(player);
            TerraformingInfo info = null;
            RaycastHit hit = default(RaycastHit);
            var ray = new Ray(player.Position + new Vector3(5, 30, 0), Vector3.down);
            Assert.True(CActorDigging.RaycastTerrain(g.World.Engine, ray, 60f, ref info, new UltraTerraformingContext(instigator), ref hit));
            Assert.True(info.isValid);
            float before = GroundAround(info.block, info.voxel);

            var generator = typeof(g).Assembly.GetType("ylands.YUltraTerraformAction+BatchGenerator");
            var stroke = generator.GetMethod("Acquire").Invoke(null, new object[] { info, instigator });
            g.World.Engine.GetModificationInterface().EnqueueModificationGenerator((ITerrainModificationSource)stroke);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (GroundAround(info.block, info.voxel) >= before && clock.Elapsed.TotalSeconds < 20)
            {
                EngineLoop.Step(0.1f);
                System.Threading.Thread.Sleep(10);
            }

            Assert.True(GroundAround(info.block, info.voxel) < before, before + " -> " + GroundAround(info.block, info.voxel));
        }

        // An object aligned to the terrain where it is put down (the editor's drag, the building preview) leans as far on
        // a slope that rises toward +z as on the same slope rising toward -z.
        [Fact]
        public void TerrainAlignmentLeansAlikeOnOppositeSlopes()
        {
            var alignment = new Tuple<bool, float>(true, 0.3f);
            Quaternion onRising, onFalling;
            GenesysEditor.AdjustAlignement(Vector3.zero, 0f, alignment, new Vector3(0, 0.8f, 0.6f), out onRising, VerticalMode.SurfaceLevel);
            GenesysEditor.AdjustAlignement(Vector3.zero, 0f, alignment, new Vector3(0, 0.8f, -0.6f), out onFalling, VerticalMode.SurfaceLevel);
            Assert.Equal(Vector3.Angle(Vector3.up, onRising * Vector3.up), Vector3.Angle(Vector3.up, onFalling * Vector3.up), 2);
        }
    }
}
