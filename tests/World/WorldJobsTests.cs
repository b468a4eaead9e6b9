using System.Linq;
using System.Reflection;
using TerrainEngine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ylands;
using CGUIMap = ylands.gui.CGUIMap;
using PlaySceneTests = Game.Tests.Starts.PlaySceneTests;

namespace Game.Tests.World
{
    // Jobs that need a running world engine, each in a newly generated yland hosted for play.
    [Collection("Engine")]
    public class WorldJobsTests
    {
        // The world engine's meshing colours the terrain with the voxels' biome colours and writes each column's top
        // colour into its block's map data; a map takes the blocks around its owner into its texture, uncovering
        // the player's surroundings.
        [Fact]
        public void TerrainColoursReachTheExploredMapAroundThePlayer()
        {
            PlaySceneTests.PlayFromMainMenu(new string[0], PlaySceneTests.HostNewYland, () =>
            {
                TerrainBlock block = g.Player.ResidentTerrainBlock;
                Color32[] columns = block.Voxels.GetCustomData<MapBlockData>().GetColors();
                Assert.Contains(columns, c => c.a == 255 && c.r > 0);

                // The map panel lays out its tiles and starts its updater on its first frame.
                var panel = new GameObject("Map panel");
                new GameObject("Map parent").transform.parent = panel.transform;
                CGUIMap gui = panel.AddComponent<CGUIMap>();
                gui.m_TiledBackground = new GameObject("Background").AddComponent<RawImage>();
                gui.m_MapButtons = new GameObject[0];
                EngineLoop.Step(0.1f);
                try
                {
                    // The map item's module, carried by the player (its owner's world is the map's world).
                    var map = new YMap();
                    int propertyOffset = 0;
                    map.OnAttach(g.Player, ref propertyOffset);
                    map.UpdateMapColors(block);
                    map.UpdateMapAlphas(block, g.Player);

                    Color32[] texture = map.GetTextureColors(block.Coordinates);
                    Assert.Contains(texture, c => c.a == 255 && c.r > 0);
                    Assert.Contains(texture, c => c.a == 0);
                }
                finally
                {
                    // The scene's exit stops the updater (CScene: m_MapPanel.Finish()).
                    typeof(CGUIMap).GetMethod("Finish", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(gui, null);
                }
            });
        }
    }
}
