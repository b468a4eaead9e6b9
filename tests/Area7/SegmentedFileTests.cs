using System.Linq;
using ylands.persistence;
using Xunit;

// The save file layout: a header, a table of named segments and their data.
public class SegmentedFileTests
{
    sealed class Bytes : SegmentedFile.ISegmentSource
    {
        readonly byte[] _data;
        public Bytes(string id, long meta, byte[] data) { ID = id; MetaData = meta; _data = data; }
        public string ID { get; private set; }
        public long MetaData { get; private set; }
        public void WriteBytes(BinarySerializer bs) { foreach (var b in _data) bs.Write(b); }
    }

    [Fact]
    public void SegmentsComeBackByName()
    {
        var writer = new SegmentedFile.Writer();
        writer.Header._1 = 43;
        writer.Header._2 = 45;
        writer.Segments.Add(new Bytes("players", 7, new byte[] { 1, 2, 3 }));
        writer.Segments.Add(new Bytes("terrain", -2, Enumerable.Range(0, 300).Select(i => (byte)i).ToArray()));

        var image = SegmentedFile.FromBytes(writer.StoreToMemory());

        Assert.Equal(43, image.Header._1);
        Assert.Equal(45, image.Header._2);
        Assert.Equal(new byte[] { 1, 2, 3 }, image.GetSegment("players").Data.ToArray());
        Assert.Equal(-2, image.GetSegment("terrain").MetaData);
        Assert.Equal(300, image.GetSegment("terrain").Data.Count);
        Assert.Null(image.GetSegment("entities"));
    }

    [Fact]
    public void ForeignBytesAreRefused()
    {
        var error = Assert.Throws<SegmentedFile.RestoreFailedException>(() => SegmentedFile.FromBytes(new byte[64]));
        Assert.Equal(SegmentedFile.RestoreFailCause.UNRECOGNIZED_FORMAT, error.Cause);
    }
}
