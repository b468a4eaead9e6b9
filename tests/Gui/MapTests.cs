using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using TerrainEngine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ylands;
using ylands.gui;
using Game.Tests.Starts;
using g = ylands.g;

namespace Game.Tests.Gui
{
    // The map (item 3235 of the shipped definitions, whose action is OPEN_MAP) in a hosted new yland: the player holds it
    // and uses it as the controller uses a held item. The jobs share one start, which ends with the scene's exit to the
    // main menu (the pause menu's), the path that stops the map panel's updater thread; each test reports its own job.
    [Collection("Engine")]
    public class MapTests
    {
        const int MapItemId = 3235;

        static readonly Action[] Jobs = { OpenMapAction, ExploredMap };
        static Dictionary<Action, Exception> s_Outcomes;

        static void Check(Action job)
        {
            if (s_Outcomes == null)
            {
                s_Outcomes = Jobs.ToDictionary(each => each, each => new Exception("The play start ended before the job ran."));
                PlaySceneTests.PlayFromMainMenu(new string[0], PlaySceneTests.HostNewYland, () =>
                {
                    GuiPanelTests.WaitForPlay();
                    // The map in the player's hands, put into the active hotbar slot.
                    var item = g.Player.AddItem(g.DB.GetItem(new AssetID(MapItemId)), 1, InventoryChangeCause.CRAFT, true);
                    CmdHotbarSet.Fire(new HotbarSlotData(item), g.Player.GetActiveHotbarSlotIndex(), true, true);
                    Frames(() => g.Player.ActiveItem == item);
                    foreach (var each in Jobs)
                    {
                        try { each(); s_Outcomes.Remove(each); }
                        catch (Exception e) { s_Outcomes[each] = e; }
                        ylands.gui.g.PanelManager.CloseAllPanels();
                    }
                    // The updater that feeds the opened map stops with the scene.
                    try { ExitStopsTheUpdater(); }
                    catch (Exception e) { s_Outcomes[ExploredMap] = e; }
                });
            }
            Exception failure;
            if (s_Outcomes.TryGetValue(job, out failure))
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        static void Frames(Func<bool> done)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 120)
            {
                EngineLoop.Step(0.05f);
                System.Threading.Thread.Sleep(5);
            }
        }

        // The player uses the held map (the controller's primary action on an item that has an action).
        static void UseHeld()
        {
            CmdUseItem.Fire(g.Player.ActiveItem, true);
            Frames(() => ylands.gui.g.PanelManager.Current != null);
            EngineLoop.Step(0.05f);
        }

        // Held, the map shows in the hand; used, its action (YOpenMapAction) opens the map panel over the game, with the
        // player's marker on it; its close button closes it, and the marker goes with it.
        static void OpenMapAction()
        {
            Assert.Equal("Map(Clone)", g.Player.Script.Visuals.GetObjectInSlot(VisualSlot._BEGIN)?.name);
            CGUIMap map = ylands.gui.g.YCanvasGUI.MapPanel;
            Assert.False(map.IsOpen);
            UseHeld();
            Assert.Same(map, ylands.gui.g.PanelManager.Current);
            Assert.True(map.IsOpen);
            Assert.True(map.m_TiledBackground.gameObject.activeSelf);
            Assert.True(map.m_PlayerLocation.enabled);

            map.OnCloseButtonClicked();
            EngineLoop.Step(0.05f);
            Assert.Null(ylands.gui.g.PanelManager.Current);
            Assert.False(map.IsOpen);
            Assert.False(map.m_TiledBackground.gameObject.activeSelf);
            Assert.False(map.m_PlayerLocation.enabled);
        }

        [Fact]
        public void UsingTheMapItemOpensTheMapPanel()
        {
            Check(OpenMapAction);
        }

        // Opened, the map shows the carried map's texture around the player: the player's column in the colour the
        // terrain's meshing gave it (its block's map data), fully uncovered, and unexplored ground clear.
        static void ExploredMap()
        {
            CGUIMap map = ylands.gui.g.YCanvasGUI.MapPanel;
            UseHeld();
            Assert.Same(map, ylands.gui.g.PanelManager.Current);

            TerrainBlock block = g.Player.ResidentTerrainBlock;
            VectorI3 voxel = block.GetVoxelFromWorldPosition(g.Player.Transform.position);
            Color32 terrain = block.Voxels.GetCustomData<MapBlockData>().GetColors()[voxel.x + voxel.z * 128];
            Assert.True(terrain.r + terrain.g + terrain.b > 0);
            int x, z;
            map.GetTextureBlockPosition(block.Coordinates, out x, out z);
            int pixel = x * 128 + voxel.x + (z * 128 + voxel.z) * CGUIMap.TEXTURE_SIZE;

            Func<Color32[]> shown = () => map.transform.Find("Map parent").GetComponentsInChildren<RawImage>()
                .Where(tile => tile.enabled && tile.texture is Texture2D)
                .Select(tile => ((Texture2D)tile.texture).GetPixels32())
                .FirstOrDefault(pixels => pixels[pixel].a == 255);
            Frames(() => shown() != null);
            Color32[] texture = shown();
            Assert.NotNull(texture);
            Assert.Equal(new[] { terrain.r, terrain.g, terrain.b }, new[] { texture[pixel].r, texture[pixel].g, texture[pixel].b });
            Assert.Contains(texture, c => c.a == 0);
        }

        [Fact]
        public void OpenedMapShowsTheExploredTerrainAroundThePlayer()
        {
            Check(ExploredMap);
        }

        // The pause menu's exit to the main menu stops the map's updater (CScene's exit: m_MapPanel.Finish()).
        static void ExitStopsTheUpdater()
        {
            object updater = typeof(CGUIMap).GetField("m_MapUpdater", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(ylands.gui.g.YCanvasGUI.MapPanel);
            PropertyInfo alive = updater.GetType().GetProperty("IsAlive");
            Assert.True((bool)alive.GetValue(updater));
            // (The harness ends the rest of the session; the next play scene's start would clear the exit's marks.)
            FieldInfo exiting = typeof(CScene).GetField("_exitting", BindingFlags.Static | BindingFlags.NonPublic);
            bool running = YlandsSceneStats.Instance.Running;
            try
            {
                CScene.Instance.ExitToMainMenu();
                Frames(() => !(bool)alive.GetValue(updater));
                Assert.False((bool)alive.GetValue(updater));
            }
            finally
            {
                exiting.SetValue(null, false);
                YlandsSceneStats.Instance.Running = running;
            }
        }
    }
}
