using Game.Tests.Starts;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using ylands;
using ylands.gui;

namespace Game.Tests.Gui
{
    // Escape leaves a panel by its button marked to answer it (CGUIPanel.CheckForEscPress), in one start: the main menu's
    // panels, then play.
    [Collection("Engine")]
    public class EscapeTests
    {
        static CGUIPanel Current { get { return ylands.gui.g.PanelManager.Current; } }

        // A key pressed as a user presses it, a moment after the last (a panel's button ignores a press within 0.1 s of another).
        static void Key(KeyCode key)
        {
            System.Threading.Thread.Sleep(150);
            GuiPanelTests.Press(key);
        }

        static void Until(Func<bool> done)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 120)
            {
                EngineLoop.Step(0.05f);
                System.Threading.Thread.Sleep(5);
            }
        }

        // In the main menu Enter turns keyboard selection on: the settings opened then select their Done, with no error
        // logged; Escape leaves the settings and the scenario list, and answers the settings' confirmation as its revert.
        // In play Escape opens the pause menu and resumes; the character panel opened with I closes on Escape and on Tab;
        // the map used from the hand closes on Escape.
        [Fact]
        public void EscapeLeavesEachPanelByItsCancelButton()
        {
            GfxQualityConfig quality = null;
            try
            {
                PlaySceneTests.PlayFromMainMenu(new string[0], () =>
                {
                    CStarterScene menu = CStarterScene.Instance;
                    quality = GfxQualityConfig.Current;
                    Until(() => Current == menu.StartMenuPanel);
                    TextWriter output = Console.Out, error = Console.Error;
                    var log = new StringWriter();
                    Console.SetOut(TextWriter.Synchronized(log));
                    Console.SetError(TextWriter.Synchronized(log));
                    try
                    {
                        Key(KeyCode.Return);
                        Assert.True(YGUIMenuItemSelector.KeyboarSelectionActive);
                        HudTests.Click(menu.StartMenuPanel.transform.Find("OnConfigurePressed").gameObject);
                        EngineLoop.Step(0.05f);
                        CGUIPanelConfig config = menu.ConfigPanels.ConfigPanelTop;
                        Assert.Same(config, Current);
                        Assert.Same(config.m_DoneButt.gameObject, EventSystem.current.currentSelectedGameObject);
                    }
                    finally
                    {
                        Console.SetOut(output);
                        Console.SetError(error);
                    }
                    Assert.DoesNotContain("Exception", log.ToString());
                    Key(KeyCode.Escape);
                    Assert.Same(menu.StartMenuPanel, Current);

                    HudTests.Click(menu.StartMenuPanel.transform.Find("Play").gameObject);
                    Assert.Same(menu.m_PanelScenarioList, Current);
                    Key(KeyCode.Escape);
                    Assert.Same(menu.StartMenuPanel, Current);

                    HudTests.Click(menu.StartMenuPanel.transform.Find("OnConfigurePressed").gameObject);
                    CGUIPanelConfig top = menu.ConfigPanels.ConfigPanelTop;
                    GfxQualityPresetLevel? before = GfxQualityConfig.Current.PresetLevel;
                    var other = before == GfxQualityPresetLevel.Low ? GfxQualityPresetLevel.Medium : GfxQualityPresetLevel.Low;
                    top._dropVisualDetails.value = top._dropVisualDetails.FindOptionByPayload((int)other);
                    HudTests.Click(top.m_DoneButt.gameObject);
                    Assert.Same(menu.ConfigPanels.ConfigPanelConfirmation, Current);
                    Assert.Equal(other, GfxQualityConfig.Current.PresetLevel);
                    Key(KeyCode.Escape);
                    Assert.Equal(before, GfxQualityConfig.Current.PresetLevel);
                    Assert.Same(menu.StartMenuPanel, Current);
                    PlaySceneTests.HostNewYland();
                }, () =>
                {
                    GuiPanelTests.WaitForPlay();
                    CGUIPanelIngMenuTop pause = ylands.gui.g.Menu.m_PanelMenuTop;
                    Key(KeyCode.Escape);
                    Assert.Same(pause, Current);
                    Key(KeyCode.Escape);
                    Assert.Null(Current);

                    foreach (KeyCode close in new[] { KeyCode.Escape, KeyCode.Tab })
                    {
                        Key(KeyCode.I);
                        Assert.Same(ylands.gui.g.CharPanel, Current);
                        Key(close);
                        Assert.Null(Current);
                    }

                    // The map (item 3235) in the hand, used with the primary action.
                    CGUIMap map = ylands.gui.g.YCanvasGUI.MapPanel;
                    var item = ylands.g.Player.AddItem(ylands.g.DB.GetItem(new AssetID(3235)), 1, InventoryChangeCause.CRAFT, true);
                    CmdHotbarSet.Fire(new HotbarSlotData(item), ylands.g.Player.GetActiveHotbarSlotIndex(), true, true);
                    Until(() => ylands.g.Player.ActiveItem == item);
                    Key(KeyCode.Mouse0);
                    Until(() => Current != null);
                    Assert.Same(map, Current);
                    Key(KeyCode.Escape);
                    Assert.Null(Current);
                    Assert.False(map.IsOpen);
                });
            }
            finally
            {
                YGUIMenuItemSelector.KeyboarSelectionActive = false;
                if (quality != null)
                {
                    GfxQualityConfig.SetCurrent(quality);
                    GameConfig.Save(); // the preferences this process keeps are read again by later tests' starts
                }
            }
        }
    }
}
