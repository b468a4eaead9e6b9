using UnityEngine;
using Xunit;
using ylands;
using ylands.persistence;

public class EntityFormatTests
{
    [Fact]
    public void EntityComesBackFromItsBinaryRecordAsTheSameObject()
    {
        string definitions = DefinitionsTests.LoadWithEntity(100, "CRATE");
        try
        {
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
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }
}
