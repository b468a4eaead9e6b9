using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using ylands;
using ylands.gui;
using g = ylands.g;

namespace Game.Tests.Gui
{
    [Collection("Engine")]
    public class HudTests
    {
        // In a hosted game the game's canvas is up with the third-person camera active and its reticle shown; the pause key
        // opens the pause menu on the panel stack, which hides the reticle; its scenario settings open the game overview (whose
        // Done goes back).
        [Fact]
        public void PauseKeyOpensPauseMenuOverTheHud() { HostedGameTests.Check("pause"); }

        // (in the hosted game that HostedGameTests shares; its Resume closes the menu after)
        internal static void PauseKeyOpensPauseMenu()
        {
            Assert.Equal(CCameraManager.ECameraType.Zelda, g.CameraMgr.activeCameraType);
            EngineLoop.Step(0.1f);
            Assert.True(ylands.gui.g.YCanvasGUI.m_TargetReticle.activeSelf);

            Input.SetKey(KeyCode.Escape, true);
            EngineLoop.Step(0.02f);
            Input.SetKey(KeyCode.Escape, false);
            EngineLoop.Step(0.02f);
            EngineLoop.Step(0.02f);
            Assert.Same(ylands.gui.g.Menu.m_PanelMenuTop, ylands.gui.g.PanelManager.Current);
            Assert.False(ylands.gui.g.YCanvasGUI.m_TargetReticle.activeSelf);
            Click(ylands.gui.g.Menu.m_PanelMenuTop.m_ScenarioSettingButton.gameObject);
            Assert.Same(ylands.gui.g.YCanvasGUI.GameOverviewPanel, ylands.gui.g.PanelManager.Current);
            Click(ylands.gui.g.YCanvasGUI.GameOverviewPanel.m_DoneButton);
            Assert.Same(ylands.gui.g.Menu.m_PanelMenuTop, ylands.gui.g.PanelManager.Current);
            Click(ylands.gui.g.Menu.m_PanelMenuTop.m_ResumeButton.gameObject);
            Assert.Null(ylands.gui.g.PanelManager.Current);
        }

        // A user's left click on the button of that object (which does nothing on a hidden or disabled button).
        internal static void Click(GameObject button)
        {
            button.GetComponent<UnityEngine.UI.Button>().OnPointerClick(new PointerEventData(EventSystem.current));
            EngineLoop.Step(0.02f);
        }

        // The hotbar's slot keys select a slot, its key pressed again while it is active too; an item then put into another
        // slot and taken in hand (as a drag onto the hotbar does) shows that slot as the hotbar's selected one.
        [Fact]
        public void HotbarShowsTheSlotTakenInHandAfterTheActiveSlotsKey() { HostedGameTests.Check("hotbar"); }

        internal static void HotbarKeys()
        {
            YGUISlotGridHotbar grid = ylands.gui.g.YHotbar.HotbarGrid;
            int before = g.Player.GetActiveHotbarSlotIndex();
            // The key 3 is hotbar slot 1 (the key 1 is the empty hand, -1); grid slot 0 is the bin, so slot i is grid slot i + 1.
            for (int press = 0; press < 2; press++)
            {
                System.Threading.Thread.Sleep(150);
                GuiPanelTests.Press(KeyCode.Alpha3);
                for (int i = 0; i < 5; i++)
                    EngineLoop.Step(0.02f);
                Assert.Equal(1, g.Player.GetActiveHotbarSlotIndex());
                Assert.Equal(2, grid.SelectedSlotIdx);
            }
            Item rope = g.Player.AddItem(g.DB.GetItem(new AssetID(2744)), 1, InventoryChangeCause.CRAFT, true);
            CmdHotbarSet.Fire(new HotbarSlotData(rope), 4, true, true);
            for (int i = 0; i < 50 && g.Player.ActiveItem != rope; i++)
                EngineLoop.Step(0.02f);
            Assert.Equal(4, g.Player.GetActiveHotbarSlotIndex());
            Assert.Equal(5, grid.SelectedSlotIdx);
            // The hotbar and the inventory as they were (one command a frame).
            CmdHotbarSet.Fire(new HotbarSlotData(), 4, false);
            EngineLoop.Step(0.02f);
            CmdDestroyItem.Fire(rope, 1);
            EngineLoop.Step(0.02f);
            CmdHotbarActivate.Fire_Slot(before);
            for (int i = 0; i < 5; i++)
                EngineLoop.Step(0.02f);
            Assert.Equal(before, g.Player.GetActiveHotbarSlotIndex());
            Assert.Equal(0, g.Player.Inventory.CountStacks(rope.Prototype));
        }

        // With the catalogue's access (the creator's equipment gives it), the character panel's catalogue tab lists the
        // items, a page at a time: a notch of the wheel scrolls its bar a line down, the bar at its end shows the entries past
        // the first page, the loom among them, which a click shows and its put-to-inventory claims; "loom" typed in the search
        // field (focused by its button) and Enter leave only the loom. Its building materials filter narrows the items to the
        // shipped blocks, the building block with its size text (a right click on an empty slot does nothing), with no error
        // in the panel's frames. The claimed loom, taken from the hotbar, is placed. A building block set on the building
        // grid fills its cell of the occupancy structure.
        [Fact]
        public void CatalogueTabFiltersBuildingMaterialsWithTheirSize() { HostedGameTests.Check("catalogue"); }

        internal static void CatalogueTab()
        {
            YGUICharPanel panel = ylands.gui.g.CharPanel;
            Func<ICatalogEntry[]> listed = () => panel.m_CatalogGrid.Slots.Select(slot => ((YGUISlotContentCatalog)slot.Content).Entry).Where(e => e != null).ToArray();
            TextWriter output = Console.Out, error = Console.Error;
            var log = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(log));
            Console.SetError(TextWriter.Synchronized(log));
            try
            {
                Input.SetKey(KeyCode.I, true);
                EngineLoop.Step(0.02f);
                Input.SetKey(KeyCode.I, false);
                EngineLoop.Step(0.02f);
                Assert.Same(panel, ylands.gui.g.PanelManager.Current);
                Click(panel.m_CatalogButton.gameObject);
                ICatalogEntry[] page = listed();
                Func<ICatalogEntry> loom = () => listed().SingleOrDefault(e => e.LocalizedName == "LOOM");
                Assert.Null(loom());
                UnityEngine.UI.Scrollbar bar = panel.m_ItemGridScrollbar;
                Input.SetAxis("Mouse ScrollWheel", -0.1f);
                EngineLoop.Step(0.02f);
                Input.SetAxis("Mouse ScrollWheel", 0f);
                Assert.Equal(1f - 1f / (bar.numberOfSteps - 1), bar.value, 3);
                int columns = panel.m_CatalogGrid.m_SlotColumns;
                Assert.Equal(page.Skip(columns), listed().Take(page.Length - columns));
                bar.value = 0f;
                var entry = (YGUISlotContentCatalog)panel.m_CatalogGrid.Slots.Single(slot => ((YGUISlotContentCatalog)slot.Content).Entry == loom()).Content;
                entry.OnPointerClick(new PointerEventData(EventSystem.current) { pointerId = -1 });
                YGUIItemPreviewPanel details = ylands.gui.g.YCanvasGUI.m_ItemPreviewPanel;
                Click(details.m_PutToInvButton.gameObject);
                Click(details.transform.Find("Close").gameObject);
                Assert.Equal(1, g.Player.Inventory.CountStacks(g.DB.GetItem(new AssetID(2704))));

                GameObject search = panel.transform.Find("SearchField/Button").gameObject;
                ExecuteEvents.Execute<IPointerClickHandler>(search, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
                Assert.True(panel.m_SearchField.isFocused);
                panel.m_SearchField.text = "loom";
                GuiPanelTests.Press(KeyCode.Return);
                Assert.False(panel.m_SearchField.isFocused);
                Assert.Equal(new[] { loom() }, listed());
                Click(search);
                int all = listed().Length;
                Assert.Equal(page, listed());
                Click(panel.transform.Find("CategoriesBottom/Filter Button Building Materials").gameObject);
                Assert.InRange(listed().Length, 1, all - 1);
                YGUISlot block = panel.m_CatalogGrid.Slots.Single(slot => ((YGUISlotContentCatalog)slot.Content).Entry is CatalogEntityVariantEntry
                    && ((CatalogEntityVariantEntry)((YGUISlotContentCatalog)slot.Content).Entry)._entity.ID == new AssetID(20));
                Assert.Equal(LanguageManager.Instance.GetTextValue("general.itemSizeAbbrev.small"), block.SizeText);
                // A right click on an empty slot of the filtered page does nothing.
                var empty = (YGUISlotContentCatalog)panel.m_CatalogGrid.Slots.First(slot => ((YGUISlotContentCatalog)slot.Content).Entry == null).Content;
                empty.OnPointerClick(new PointerEventData(EventSystem.current) { pointerId = -2 });
                Assert.Same(panel, ylands.gui.g.PanelManager.Current);
                Click(panel.m_CloseButton.gameObject);
            }
            finally
            {
                Console.SetOut(output);
                Console.SetError(error);
            }
            Assert.DoesNotContain("Exception", log.ToString());
            float pitch = GuiPanelTests.Look(28);
            WorkstationTests.Take(2704);
            WorkstationTests.Place().Destroy();
            GuiPanelTests.Look(pitch);

            Vector3 spot = (g.Player.Position + new Vector3(3, 1, 3)) / 0.375f;
            spot = new Vector3(Mathf.Round(spot.x), Mathf.Round(spot.y), Mathf.Round(spot.z)) * 0.375f;
            Entity placed = EntityDamageTests.Place(20, spot);
            Assert.True(CCollisionStructure.Instance.IsFullSubvoxel(spot + new Vector3(-0.1875f, 0.1875f, -0.1875f)));
            placed.Destroy();
        }
    }
}
