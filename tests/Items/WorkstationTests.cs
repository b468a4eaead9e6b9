using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using ylands;
using ylands.gui;
using Xunit;
using g = ylands.g;

[Collection("Engine")]
public class WorkstationTests
{
    // In the hosted game (HostedGameTests), the player places the shipped loom got with /additem from the hotbar with a
    // click: a tap of the use key picks it up again, a held one (placed anew) opens its panel. Two fibres teach cloth,
    // which the grid lists but the craft button refuses; with a third it weaves, taking the fibres, and after the
    // recipe's time the take-all button brings the cloth. The shuttle dragged onto the upgrade slot lets the loom list and
    // make the sail of two cloths.
    internal static void Loom()
    {
        Player player = g.Player;
        ItemPrototype loomItem = g.DB.GetItem(new AssetID(2704)), fibre = g.DB.GetItem(new AssetID(2701)), cloth = g.DB.GetItem(new AssetID(2702));
        YGUICharPanel panel = ylands.gui.g.CharPanel;
        float pitch = Game.Tests.Gui.GuiPanelTests.Look(28); // at the ground ahead of the player
        Entity loom = null;
        player.ModBaseAttribute(PlayerAttribute.CATALOGUE, -1); // a player without the creator's catalogue
        try
        {
            Take(2704, 1);
            loom = player.ActiveItem.Object; // the loom placed: taken away at the end even if it never comes into focus
            Place();
            Click(KeyCode.Mouse1, 1);
            Until(() => player.Inventory.CountStacks(loomItem) == 1);
            Take(2704);
            loom = player.ActiveItem.Object;
            Place();
            Chat("/additem 2701 2");
            Input.SetKey(KeyCode.Mouse1, true);
            try { Until(() => ylands.gui.g.PanelManager.Current == panel); }
            finally { Input.SetKey(KeyCode.Mouse1, false); }
            WorkstationModule workstation = loom.GetModule<WorkstationModule>();
            Assert.Same(workstation, panel.m_WorkstationArea.ActiveWorkstation);

            UnityEngine.UI.Button craft = panel.m_CraftingOuput.m_CraftButton;
            Pick(panel, 2706);
            Assert.False(craft.interactable);
            Chat("/additem 2701 1");
            Pick(panel, 2706);
            craft.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Until(() => workstation.PendingJobs.Count == 1);
            Assert.Equal(0, player.Inventory.CountStacks(fibre));
            Until(() => workstation.Stash.Count == 1, 150);
            panel.m_WorkstationArea.m_TakeAllButton.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Until(() => player.Inventory.CountStacks(cloth) == 1);

            Chat("/additem 2702 1");
            Chat("/additem 2703 1");
            Press(KeyboardBindings.Instance.Get(ActionTrigger.TOGGLE_INVENTORY).Primary.Key.AsKeyCode());
            var slot = panel.m_WorkstationArea.m_ImprovGrid.Slots[0].Content;
            var from = panel.m_InventoryGrid.Slots[Array.FindIndex(player.Inventory.Slots, item => item != null && item.Prototype.ID == new AssetID(2703))].Content;
            Game.Tests.Gui.GuiPanelTests.Drag(from, slot);
            Press(KeyboardBindings.Instance.Get(ActionTrigger.TOGGLE_CRAFTING).Primary.Key.AsKeyCode());
            Pick(panel, 2707);
            craft.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Until(() => player.Inventory.CountStacks(cloth) == 0 && workstation.PendingJobs.Count == 1);
        }
        finally
        {
            if (ylands.gui.g.PanelManager.Current == panel) ylands.gui.g.PanelManager.GoBackInPanelSuccession();
            Game.Tests.Gui.GuiPanelTests.Look(pitch);
            if (loom != null && loom.World != null) loom.Destroy();
            if (g.Player != null) g.Player.ModBaseAttribute(PlayerAttribute.CATALOGUE, 1);
        }
    }

    [Fact]
    public void TheLoomOpensOnAHeldUseAndWeavesTheClothAndTheSailThatItsGridLists() { HostedGameTests.Check("loom"); }

    // A click where the placing preview of the item in hand rests; the item (the loom) then stands there, aimed at.
    internal static Entity Place(int item = 2704)
    {
        Vector3 last = new Vector3(float.NaN, 0, 0);
        Until(() => { bool resting = g.Placer.IsActive && g.Placer.PreviewPosition == last; last = g.Placer.IsActive ? g.Placer.PreviewPosition : last; return resting && g.Placer.ReadyToPlace; });
        Click(KeyCode.Mouse0, 1);
        Entity placed = null;
        Until(() => (placed = g.Focusables.Focus.Entity) != null && placed.Prototype.ID == new AssetID(item));
        return placed;
    }

    // The recipe's slot in the panel's grid, clicked.
    static void Pick(YGUICharPanel panel, int recipe)
    {
        Frames(3);
        var content = panel.m_CraftingGrid.Slots.Select(slot => (YGUISlotContentCrafting)slot.Content)
            .Single(each => each.CraftingOpt != null && each.CraftingOpt.Recipe.ID == new AssetID(recipe));
        content.OnPointerClick(new PointerEventData(EventSystem.current) { pointerId = -1 });
        Frames(1);
    }

    // The item got with /additem (with empty hands, so that it comes to the hotbar's last slot), then in hand.
    internal static void Take(int item, int count)
    {
        Press(KeyboardBindings.Instance.Get(ActionTrigger.ACTIVATE_HOTBAR_SLOT_1).Primary.Key.AsKeyCode());
        Chat("/additem " + item + " " + count);
        Take(item);
    }

    // The item's hotbar slot picked with its key, unless it is in hand.
    internal static void Take(int item)
    {
        var id = new AssetID(item);
        if (g.Player.ActiveItem != null && g.Player.ActiveItem.Prototype.ID == id) return;
        int slot = Enumerable.Range(0, Player.HOTBAR_SLOT_COUNT).First(i => g.Player.GetHotbarSlot(i).Item != null && g.Player.GetHotbarSlot(i).Item.Prototype.ID == id);
        Press(KeyboardBindings.Instance.Get(ActionTrigger.ACTIVATE_HOTBAR_SLOT_1 + slot + 1).Primary.Key.AsKeyCode());
    }

    internal static void Chat(string line)
    {
        CSingleton<CChat>.Instance.ProcessConsoleInput(line);
        Frames(2);
    }

    // The key held for frames frames, then let go.
    internal static void Click(KeyCode key, int frames)
    {
        Input.SetKey(key, true);
        try { Frames(frames); }
        finally { Input.SetKey(key, false); }
        Frames(4);
    }

    static void Press(KeyCode key) { Click(key, 1); }

    internal static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            EngineLoop.Step(0.1f);
    }

    internal static void Until(Func<bool> done, int frames = 30, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
    {
        for (int i = 0; i < frames && !done(); i++)
            EngineLoop.Step(0.1f);
        Assert.True(done(), "line " + line);
    }
}
