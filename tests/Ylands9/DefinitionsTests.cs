using System;
using System.IO;
using UnityEngine;
using Xunit;
using ylands;

public class DefinitionsTests
{
    [Fact]
    public void ShippedDefinitionsLoadWithTheirReferencesResolved()
    {
        string resources = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(resources, "002_ylands", "Resources")))
            resources = Path.GetDirectoryName(resources);
        resources = Path.Combine(resources, "002_ylands", "Resources");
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
