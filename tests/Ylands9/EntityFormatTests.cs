using System.IO;
using UnityEngine;
using Xunit;
using ylands;
using ylands.persistence;

public class EntityFormatTests
{
    [Fact]
    public void EntityComesBackFromItsBinaryRecordAsTheSameObject()
    {
        string shipped = DefinitionsTests.ShippedResources();
        string extra = Path.Combine(Path.GetTempPath(), "Ylands9Entity" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(extra, "Definitions", "InteractiveContexts"));
        File.WriteAllText(Path.Combine(extra, "Definitions", "InteractiveContexts", "_Crate.xml"),
            "<object type=\"ylands.EntityPrototype\"><ID>100</ID><Name>CRATE</Name>" +
            "<WorldPrefabs><entries size=\"1\"><entry>Ylands9/Crate</entry></entries></WorldPrefabs>" +
            "<Facets><entries size=\"0\"></entries></Facets></object>");
        Resources.RegisterPrefab("Ylands9/Crate", () => new GameObject("Crate"));
        Resources.Folders.Add(shipped);
        Resources.Folders.Add(extra);
        try
        {
            DataSource.Reload();
            var crate = g.DB.GetEntity(new AssetID(100));
            var entity = Entity.Create(crate, new Vector3(1, 2, 3), Quaternion.identity, crate.WorldPrefabs[0], name: "box");

            var record = new BinarySerializer();
            entity.SerializeToBinary(record, new ObjectWriteContext(ObjectSerializationFlags.SaveLoad));
            var read = Entity.Deserialize(new BinaryDeserializer(record.Bytes), new ObjectReadContext(ObjectSerializationFlags.SaveLoad, null));

            Assert.Same(crate, read.Prototype);
            Assert.Equal(entity.Position, read.Position);
            Assert.Equal("box", read.Name);
            Assert.Equal(entity.Prefab, read.Prefab);
        }
        finally
        {
            Resources.Folders.Remove(shipped);
            Resources.Folders.Remove(extra);
            Directory.Delete(extra, true);
        }
    }
}
