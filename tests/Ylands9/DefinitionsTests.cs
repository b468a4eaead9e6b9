using System;
using System.IO;
using UnityEngine;
using Xunit;
using ylands;

public class DefinitionsTests
{
    // The Resources folder that ships with the game's code.
    internal static string ShippedResources()
    {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "002_ylands", "Resources")))
            root = Path.GetDirectoryName(root);
        return Path.Combine(root, "002_ylands", "Resources");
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
        }
        finally
        {
            Resources.Folders.Remove(resources);
        }
    }
}
