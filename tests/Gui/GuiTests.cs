using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using ylands;
using ylands.gui;
using Xunit;

public class GuiTests
{
    [Fact]
    public void ResetBringsReadTutorialHintsBack()
    {
        typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var hints = TutorialHintEntryProcessor.GetHintEntry("OpenCraftingPanel", AssetID.INVALID, null);
        Assert.Single(hints);
        hints[0].MarkAsRead();
        Assert.Empty(TutorialHintEntryProcessor.GetHintEntry("OpenCraftingPanel", AssetID.INVALID, null));

        TutorialHintEntryProcessor.ResetHintReadState();

        Assert.Single(TutorialHintEntryProcessor.GetHintEntry("OpenCraftingPanel", AssetID.INVALID, null));
    }

    [Fact]
    public void ClickOnTheBlockerClosesThePanelAboveIt()
    {
        new GameObject("PanelManager").AddComponent<YGUIPanelManager>();
        var tooltipGo = new GameObject("Tooltip");
        tooltipGo.SetActive(false);
        tooltipGo.AddComponent<YGUITooltip>().m_Panel = new GameObject("TooltipPanel");
        tooltipGo.SetActive(true);
        var blocker = new GameObject("ClickBlocker").AddComponent<YGUIClickBlocker>();
        var canvas = new GameObject("Canvas");
        var panelGo = new GameObject("Panel");
        panelGo.transform.SetParent(canvas.transform, false);
        panelGo.SetActive(false);
        var panel = panelGo.AddComponent<CGUIPanel>();
        panel.m_BlockClicksBelow = true;
        panel.m_ClickOutsideClosesThis = true;

        ylands.gui.g.PanelManager.ShowPanel(panel);
        Assert.Same(panel, ylands.gui.g.PanelManager.Current);
        Assert.True(blocker.gameObject.activeSelf);
        Assert.Equal(panelGo.transform.GetSiblingIndex() - 1, blocker.transform.GetSiblingIndex());

        blocker.OnPointerClick(null);

        Assert.Null(ylands.gui.g.PanelManager.Current);
        Assert.False(panel.IsOpen);
        Assert.False(blocker.gameObject.activeSelf);
    }
}

// The catalog model that the editor's and the crafting catalog grids browse.
[Collection("Engine")]
public class GuiCatalogTests
{
    // An item of the definitions is listed under items; marked favourite it stays so when the catalog is rebuilt and
    // the favourites filter finds it.
    [Fact]
    public void CatalogListsItemsAndKeepsFavouritesAcrossRebuild()
    {
        string definitions = DefinitionsTests.LoadWithEntity(131, "GUICATROPE",
            "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>10</MaxStackCount></object></entry>");
        ICatalogEntry rope = null;
        try
        {
            CatalogEntryLibrary.ReInit();
            var items = new List<ICatalogEntry>();
            CatalogEntryLibrary.CollectMatching(items, new CatalogEntryFilter { Flags = CatalogFilterFlags.WithItems });
            rope = items.OfType<CatalogEntityVariantEntry>().Single(e => e._entity.ID == new AssetID(131));
            Assert.True(rope.ToggleFavorite());

            CatalogEntryLibrary.ReInit();
            var favourites = new List<ICatalogEntry>();
            CatalogEntryLibrary.CollectMatching(favourites, new CatalogEntryFilter { Flags = CatalogFilterFlags.WithItems, OnlyFavorite = true });
            rope = Assert.Single(favourites);
            Assert.Equal(new AssetID(131), ((CatalogEntityVariantEntry)rope)._entity.ID);
        }
        finally
        {
            if (rope != null) rope.IsFavorite = false;
            DefinitionsTests.RemoveDefinitions(definitions);
            CatalogEntryLibrary.ReInit();
        }
    }
}
