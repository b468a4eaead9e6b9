/*
 * Three sets of GUI checks against the live game types: tutorial hints and the panel click
 * blocker, the catalog's favourites, and the feedback mail's SMTP connection. Each test builds
 * only the objects it needs, or adds the shipped Resources folder and loads settings through
 * GameConfig's start-up hook by reflection. Shared state it changes (settings values, Resources
 * folders, favourite marks, player preferences) is put back in a finally block so later tests see
 * it as before.
 */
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
        // Loads settings as the program does at start, before any hint is looked up.
        typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var hints = TutorialHintEntryProcessor.GetHintEntry("OpenCraftingPanel", AssetID.INVALID, null);
        Assert.Single(hints);
        // A hint marked read is left out of the next lookup, so the same query then comes back
        // empty.
        hints[0].MarkAsRead();
        Assert.Empty(TutorialHintEntryProcessor.GetHintEntry("OpenCraftingPanel", AssetID.INVALID, null));

        // Clearing the read state makes the one hint show up again for the same query.
        TutorialHintEntryProcessor.ResetHintReadState();

        Assert.Single(TutorialHintEntryProcessor.GetHintEntry("OpenCraftingPanel", AssetID.INVALID, null));
    }

    [Fact]
    public void ClickOnTheBlockerClosesThePanelAboveIt()
    {
        new GameObject("PanelManager").AddComponent<YGUIPanelManager>();
        var tooltipGo = new GameObject("Tooltip");
        // The tooltip object stays inactive until its panel field is set, so the component's
        // start-up calls run with that field already in place.
        tooltipGo.SetActive(false);
        tooltipGo.AddComponent<YGUITooltip>().m_Panel = new GameObject("TooltipPanel");
        tooltipGo.SetActive(true);
        var blocker = new GameObject("ClickBlocker").AddComponent<YGUIClickBlocker>();
        var canvas = new GameObject("Canvas");
        var panelGo = new GameObject("Panel");
        panelGo.transform.SetParent(canvas.transform, false);
        panelGo.SetActive(false);
        var panel = panelGo.AddComponent<CGUIPanel>();
        // Blocking clicks below brings up the blocker; closing on an outside click makes a click
        // on that blocker close the panel.
        panel.m_BlockClicksBelow = true;
        panel.m_ClickOutsideClosesThis = true;

        ylands.gui.g.PanelManager.ShowPanel(panel);
        Assert.Same(panel, ylands.gui.g.PanelManager.Current);
        Assert.True(blocker.gameObject.activeSelf);
        // The blocker becomes the sibling just before the panel, e.g. blocker at 0 and panel at 1,
        // so it lies under the panel and catches clicks outside it.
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
        // Entity 131 carries an item facet, so it counts as an item in the catalog.
        string definitions = DefinitionsTests.LoadWithEntity(131, "GUICATROPE",
            "<entry><object type=\"ylands.ItemPrototype\"><MaxStackCount>10</MaxStackCount></object></entry>");
        ICatalogEntry rope = null;
        try
        {
            CatalogEntryLibrary.ReInit();
            var items = new List<ICatalogEntry>();
            CatalogEntryLibrary.CollectMatching(items, new CatalogEntryFilter { Flags = CatalogFilterFlags.WithItems });
            // Exactly one variant entry for entity 131 must be among the listed items.
            rope = items.OfType<CatalogEntityVariantEntry>().Single(e => e._entity.ID == new AssetID(131));
            Assert.True(rope.ToggleFavorite());

            // The mark has to survive this rebuild, so the favourites-only filter then finds just
            // this entry.
            CatalogEntryLibrary.ReInit();
            var favourites = new List<ICatalogEntry>();
            CatalogEntryLibrary.CollectMatching(favourites, new CatalogEntryFilter { Flags = CatalogFilterFlags.WithItems, OnlyFavorite = true });
            rope = Assert.Single(favourites);
            Assert.Equal(new AssetID(131), ((CatalogEntityVariantEntry)rope)._entity.ID);
        }
        finally
        {
            // Only an entry that was found has a mark to clear.
            if (rope != null) rope.IsFavorite = false;
            DefinitionsTests.RemoveDefinitions(definitions);
            // Rebuilt after the definitions are removed, so entity 131 is no longer listed.
            CatalogEntryLibrary.ReInit();
        }
    }
}

// Feedback from the game's menu goes by mail through the SMTP server its setting names.
[Collection("Engine")]
public class GuiFeedbackTests
{
    // Sent from the feedback panel, the mail opens an SMTP conversation with the server and port of the settings, here
    // a tiny listener on a free port of this machine, never the address the code once named.
    [Fact]
    public void FeedbackMailGoesToTheSmtpServerOfTheSetting()
    {
        // Settings are loaded only when that has not happened yet, so the settings values can be
        // read and set.
        if (typeof(GameConfig).GetField("_variables", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null)
            typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        // Port 0 lets the system pick a free port, read back from the local endpoint below.
        var smtp = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        smtp.Start();
        string server = CvarFeedbackSmtpServer.Value;
        int port = CvarFeedbackSmtpPort.Value;
        CvarFeedbackSmtpServer.Value = "127.0.0.1";
        CvarFeedbackSmtpPort.Value = ((System.Net.IPEndPoint)smtp.LocalEndpoint).Port;
        Resources.Folders.Add(DefinitionsTests.ShippedResources());
        GameObject[] chat;
        ChatCommandTests.OpenChat(out chat);
        var manager = new GameObject("PanelManager").AddComponent<YGUIPanelManager>();
        var panel = new GameObject("Feedback").AddComponent<CGUIPanelFeedback>();
        panel.m_Email = new GameObject("Email").AddComponent<UnityEngine.UI.InputField>();
        panel.m_Desc = new GameObject("Description").AddComponent<UnityEngine.UI.InputField>();
        try
        {
            panel.m_Desc.text = "The raft sinks.";
            // Sending must connect to the listener within five seconds.
            panel.OnSendPressed();

            var accepted = smtp.AcceptTcpClientAsync();
            Assert.True(accepted.Wait(5000));
            using (var client = accepted.Result)
            using (var stream = client.GetStream())
            {
                // The listener answers as an SMTP server with a 220 greeting; a reply starting
                // with EHLO shows the client reached the server and port taken from the settings.
                var greeting = System.Text.Encoding.ASCII.GetBytes("220 localhost ESMTP\r\n");
                stream.Write(greeting, 0, greeting.Length);
                Assert.StartsWith("EHLO", new System.IO.StreamReader(stream).ReadLine());
            }
        }
        finally
        {
            smtp.Stop();
            PlayerPrefs.DeleteKey("lastGenFeebackSentForVer"); // the basic feedback sent: a later test's panel offers it again
            CvarFeedbackSmtpServer.Value = server;
            CvarFeedbackSmtpPort.Value = port;
            Resources.Folders.Remove(DefinitionsTests.ShippedResources());
            ChatCommandTests.CloseChat(chat);
            // Each created component's whole object is destroyed, its input fields included.
            foreach (var o in new Component[] { manager, panel, panel.m_Email, panel.m_Desc })
                Object.DestroyImmediate(o.gameObject);
        }
    }
}
