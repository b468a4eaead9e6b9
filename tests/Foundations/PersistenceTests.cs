/*
 * Round-trips save data through bytes: a SegmentedFile with a header and two named segments, one
 * of them compressed on write. It also rejects 40 zero bytes, and checks that both chunk
 * compression algorithms restore an 8×8×8 chunk. DefinitionXmlTests reads a definition object by
 * field names, warns on an unknown field and clones the object.
 */
using System;
using System.Linq;
using TerrainEngine;
using Xunit;
using ylands.persistence;

public class PersistenceTests
{
    [Fact]
    public void SegmentedFileKeepsHeaderAndSegmentsThroughBytes()
    {
        var plain = new ByteArraySegment("settings");
        plain.SetUncompressedBytes(new ArraySegment<byte>(new byte[] { 1, 2, 3, 4, 5 }));
        var packed = new ByteArraySegment("world.data") { bCompressOnWrite = true };
        // 4000 bytes cycling through 0..6 compress well, which the last assert relies on.
        var world = Enumerable.Range(0, 4000).Select(i => (byte)(i % 7)).ToArray();
        packed.SetUncompressedBytes(new ArraySegment<byte>(world));

        var writer = new SegmentedFile.Writer();
        // Header fields _1 and _3 get a positive and a negative value, and both are read back.
        writer.Header._1 = 7;
        writer.Header._3 = -2;
        writer.Segments.Add(plain);
        writer.Segments.Add(packed);
        byte[] file = writer.StoreToMemory();

        var image = SegmentedFile.FromBytes(file);
        Assert.Equal(7, image.Header._1);
        Assert.Equal(-2, image.Header._3);
        var plainIn = new ByteArraySegment("settings");
        // Restoring into fresh segments of the same names gives back the uncompressed bytes.
        plainIn.Restore(image.GetSegment("settings"));
        var packedIn = new ByteArraySegment("world.data");
        packedIn.Restore(image.GetSegment("world.data"));
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, plainIn.GetUncompressedBytes().ToArray());
        Assert.Equal(world, packedIn.GetUncompressedBytes().ToArray());
        // The stored world.data is smaller than its 4000 uncompressed bytes, so it was written
        // compressed.
        Assert.True(image.GetSegment("world.data").Data.Count < world.Length);
    }

    [Fact]
    public void SegmentedFileRejectsOtherData()
    {
        // 40 zero bytes are not a segmented file, so FromBytes throws RestoreFailedException with
        // the cause UNRECOGNIZED_FORMAT.
        var error = Assert.Throws<SegmentedFile.RestoreFailedException>(() => SegmentedFile.FromBytes(new byte[40]));
        Assert.Equal(SegmentedFile.RestoreFailCause.UNRECOGNIZED_FORMAT, error.Cause);
    }

    [Theory]
    [InlineData(ChunkCompressionAlgorithm.DefaultRle)]
    [InlineData(ChunkCompressionAlgorithm.TypeIn7BitsRle)]
    public void ChunkCompressorRestoresTheChunk(ChunkCompressionAlgorithm algorithm)
    {
        const int size = 8;
        var chunk = new ByteData[size * size * size];
        for (int i = 0; i < chunk.Length; i++)
            chunk[i] = i < 300 ? new ByteData((byte)(1 + i / 100), (byte)(i % 3 == 0 ? 255 : 128)) : default(ByteData);

        var bs = new BinarySerializer();
        ChunkCompressor.Compress(algorithm, bs, chunk, size, size, size);
        var restored = new ByteData[chunk.Length];
        var ds = new BinaryDeserializer(bs.Bytes);
        ChunkCompressor.Decompress(algorithm, ds, restored, size, size, size);

        Assert.Equal(chunk.Select(v => v.Type), restored.Select(v => v.Type));
        Assert.Equal(chunk.Select(v => v.Volume), restored.Select(v => v.Volume));
        // Decompress must consume exactly what Compress wrote, leaving no bytes behind.
        Assert.Equal(0, ds.RemainingBytes);
    }
}

public class DefinitionXmlTests
{
    [Fact]
    public void DefinitionReadsFieldsByNameAndWritesBackTheSame()
    {
        // The context collects the warnings raised by the read.
        var context = new ylands.persistence.Context(null, null);
        var text = "<object type=\"ylands.YearTemperature\">" +
                   "<MarchTemperature><Max>8</Max><Min>-2</Min></MarchTemperature>" +
                   "<RetiredField>1</RetiredField>" +
                   "</object>";

        var year = (ylands.YearTemperature)ylands.persistence.XmlPersistence.ReadStringAsObject(text, context);

        // Only March is given, and the average of 8 and -2 is 3. So month index 2 is March, months
        // count from 0, and January stays at 0.
        Assert.Equal(3f, year.GetMonthTemperature(2).Avg);
        Assert.Equal(0f, year.JanuaryTemperature.Max);
        // The unknown RetiredField gives exactly one warning, and the read still succeeds.
        Assert.Single(context.Warnings);
        // Cloning through serialization keeps March's Max and Min.
        var copy = ylands.persistence.XmlPersistence.CloneViaSerialization(year);
        Assert.Equal(-2f, copy.MarchTemperature.Min);
        Assert.Equal(8f, copy.MarchTemperature.Max);
    }
}
