using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class DefinitionsTests
{
    // The Resources folder that ships with the game's code. The program loads its settings (GameConfig's start-up
    // hook) before anything reads these, and some definitions read settings: a test that comes first does the same.
    internal static string ShippedResources()
    {
        if (typeof(GameConfig).GetField("_variables", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null)
            typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        string root = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "Resources")))
            root = Path.GetDirectoryName(root);
        return Path.Combine(root, "Resources");
    }

    // Loads the shipped definitions and one entity prototype (with one world prefab and the given facets) from a
    // Resources folder of the test's own; returns that folder for RemoveDefinitions.
    internal static string LoadWithEntity(int id, string name, string facets = "", string fields = "")
    {
        string extra = NewDefinitions();
        AddEntity(extra, id, name, facets, fields);
        DataSource.Reload();
        return extra;
    }

    // A Resources folder of the test's own, read after the shipped one (DataSource.Reload loads both).
    internal static string NewDefinitions()
    {
        string extra = Path.Combine(Path.GetTempPath(), "DefinitionsTests" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(extra);
        Resources.Folders.Add(ShippedResources());
        Resources.Folders.Add(extra);
        return extra;
    }

    // Writes one more entity prototype into the test's Resources folder (DataSource.Reload reads it). Resources keeps
    // what it loaded by path, so each test names its entities apart from the other tests'.
    internal static void AddEntity(string extra, int id, string name, string facets = "", string fields = "")
    {
        AddDefinition(extra, "InteractiveContexts", name,
            "<object type=\"ylands.EntityPrototype\"><ID>" + id + "</ID><Name>" + name + "</Name><Class><entries size=\"0\"></entries></Class>" + fields +
            "<WorldPrefabs><entries size=\"1\"><entry>DefinitionsTests/" + name + "</entry></entries></WorldPrefabs>" +
            "<Facets><entries size=\"" + (facets.Split(new[] { "<entry>" }, StringSplitOptions.None).Length - 1) + "\">" + facets + "</entries></Facets></object>");
        Resources.RegisterPrefab("DefinitionsTests/" + name, () => { var go = new GameObject(name); go.AddComponent<BoxCollider>(); return go; });
    }

    internal static void AddDefinition(string extra, string kind, string name, string xml)
    {
        Directory.CreateDirectory(Path.Combine(extra, "Definitions", kind));
        File.WriteAllText(Path.Combine(extra, "Definitions", kind, "_" + name + ".xml"), xml);
    }

    internal static void RemoveDefinitions(string extra)
    {
        Resources.Folders.Remove(ShippedResources());
        Resources.Folders.Remove(extra);
        Directory.Delete(extra, true);
    }

    [Fact]
    public void ShippedDefinitionsLoadWithTheirReferencesResolved()
    {
        string resources = ShippedResources();
        Resources.Folders.Add(resources);
        try
        {
            DataSource.Reload();

            var bundle = DataSource.Instance.GetArtKitBundle(new AssetID(1));
            Assert.Equal("DEFAULT", bundle.Default.Name);
            Assert.Same(bundle, DataSource.Instance.ArtPresets.AttackArt);
            // A field that names its dictionary's keys as references twice (Key and Both) still loads.
            Assert.Same(DataSource.Instance.GetBiotope(new AssetID(3)), DataSource.Instance.GetBiomeArea(new AssetID(1)).SeaBiotope);
        }
        finally
        {
            Resources.Folders.Remove(resources);
        }
    }
}
