/*
 * Writes three id-map text files into a Resources folder placed ahead of the shipped one, then
 * reloads the definitions so that LegacyAssetIdMap reads those files. It checks how
 * EntityVariantId.ReadFromLegacyCatalogId upgrades an id, depending on the save version given.
 * ForgetMaps clears the maps' static caches through reflection before and after, and the finally
 * rebuilds the maps with Initialize.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using ylands;
using ylands.legacy;
using Xunit;

[Collection("Engine")]
public class LegacyIdMapTests
{
    static void ForgetMaps()
    {
        // The four cached maps are set to null, so the next load can't reuse maps read earlier.
        foreach (var name in new[] { "_30To31Entities", "_26To27Entities", "_pre26Item", "_pre26ItemRev" })
            typeof(LegacyAssetIdMap).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    }

    // The definitions' load reads the id maps from their text assets; an id of an older save format is brought up
    // through each later map: pre-26 item ids, then the 26 and the 30 entity maps.
    [Fact]
    public void OldCatalogIdsAreUpgradedThroughTheMapsTheDefinitionsLoad()
    {
        string folder = Path.Combine(Path.GetTempPath(), "LegacyIdMaps" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "Definitions"));
        // Each line maps an old id to a new one, with a space between them.
        File.WriteAllText(Path.Combine(folder, "Definitions/LegacyItemAssetIdMap.txt"), "5 105\n");
        File.WriteAllText(Path.Combine(folder, "Definitions/EntityIdMap26.txt"), "105 205\n106 206\n");
        File.WriteAllText(Path.Combine(folder, "Definitions/EntityIdMap30.txt"), "205 305\n");
        string shipped = DefinitionsTests.ShippedResources();
        // The folder is inserted at index 0, ahead of the shipped folder, which is added at the
        // end.
        Resources.Folders.Insert(0, folder);
        Resources.Folders.Add(shipped);
        try
        {
            ForgetMaps();
            DataSource.Reload();

            // At version 20, catalog id 5 | (2 << 16) = 131077. Its low 16 bits, 5, go 5 → 105
            // (pre-26 items) → 205 (map 26) → 305 (map 30), and the high bits give prefab index 2.
            EntityVariantId pre26 = EntityVariantId.ReadFromLegacyCatalogId(5u | (2u << 16), 20);
            Assert.Equal(new AssetID(305), pre26.PrototypeId);
            Assert.Equal(2, pre26.Variant.PrefabIndex);
            // At version 26, map 26 turns 106 into 206, which has no entry in map 30 and so stays.
            Assert.Equal(new AssetID(206), EntityVariantId.ReadFromLegacyCatalogId(106, 26).PrototypeId);
            Assert.Equal(new AssetID(305), EntityVariantId.ReadFromLegacyCatalogId(205, 30).PrototypeId);
            // At version 31 neither map applies, so 205 is kept.
            Assert.Equal(new AssetID(205), EntityVariantId.ReadFromLegacyCatalogId(205, 31).PrototypeId);
            // The reverse pre-26 map leads 105 back to 5.
            Assert.Equal(new AssetID(5), LegacyAssetIdMap.GetPre26ItemIdReverseMap()[new AssetID(105)]);
        }
        finally
        {
            Resources.Folders.Remove(folder);
            Directory.Delete(folder, true);
            ForgetMaps();
            LegacyAssetIdMap.Initialize();
            Resources.Folders.Remove(shipped);
        }
    }
}
