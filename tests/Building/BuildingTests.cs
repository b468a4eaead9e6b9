using Guid = System.Guid;
using Environment = System.Environment;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;
using ylands.scripts;
using PlaySceneTests = Game.Tests.Starts.PlaySceneTests;

namespace Game.Tests.Building
{
    // Building jobs in a newly generated yland hosted for play (or opened in the world editor).
    [Collection("Engine")]
    public class BuildingTests
    {
        // The chat's console commands with the developer commands allowed, as the AllowDevCommands setting allows them.
        static void WithDevCommands(System.Action body)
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
        public void BlueprintLoadedFromCompositesStandsWhereTheReticlePointsAtTheTerrain()
        {
            string name = "BuildingTest" + Guid.NewGuid().ToString("N");
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Ylands", "Composites", name + ".bytes");
            PlaySceneTests.PlayFromMainMenu(new string[0], () => PlaySceneTests.HostNewYland((save, avatar) => new GameEditGameMode(save)), () => WithDevCommands(() =>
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
            }));
        }
    }
}
