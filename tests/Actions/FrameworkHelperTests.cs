using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

// The framework helpers that nothing in the game calls (no caller, no name in a string or data file):
// what each does, through its own code.
public class ActionsFrameworkHelperTests
{
    public class Settings
    {
        public string Name;
        public int Size;
    }

    // Saved settings are read back as written; the folder the file goes into is made on the way.
    [Fact]
    public void XmlMgrReadsBackTheSettingsItSaved()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        try
        {
            string path = Path.Combine(folder, "sub", "settings.xml");
            Assert.True(TerrainEngine.XmlMgr.SaveXMLFile(path, new Settings { Name = "north", Size = 7 }));

            Settings read = TerrainEngine.XmlMgr.GetXMLFile<Settings>(path);

            Assert.Equal("north", read.Name);
            Assert.Equal(7, read.Size);
            Assert.Null(TerrainEngine.XmlMgr.GetXMLFile<Settings>(Path.Combine(folder, "missing.xml")));
        }
        finally
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }

    // Compressed bytes inflate back to the input, and compression makes a repetitive input smaller.
    [Fact]
    public void ZlibMgrDecompressesWhatItCompressed()
    {
        byte[] input = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("voxel block ", 500)));

        byte[] packed = FrameWork.ZlibMgr.GetResult(input, true);

        Assert.True(packed.Length < input.Length / 10);
        Assert.Equal(input, FrameWork.ZlibMgr.GetResult(packed, false));
    }

    // The checksum of an input longer than the 5552 bytes summed between two reductions is the one a zlib
    // stream carries at its end (big-endian), and a known short one is right.
    [Fact]
    public void Adler32MatchesTheChecksumOfAZlibStream()
    {
        Type type = typeof(GeneralLog).Assembly.GetType("FrameWork.Adler32");
        object adler = Activator.CreateInstance(type, true);
        Func<byte[], long> checksum = buf => (long)type.GetMethod("adler32", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(adler, new object[] { 1L, buf, 0, buf.Length });
        byte[] input = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7 % 251)).ToArray();
        byte[] packed = FrameWork.ZlibMgr.Compress(input, 6, 0);
        long trailer = ((long)packed[packed.Length - 4] << 24) | ((long)packed[packed.Length - 3] << 16) | ((long)packed[packed.Length - 2] << 8) | packed[packed.Length - 1];

        Assert.Equal(trailer, checksum(input));
        Assert.Equal(0x11E60398L, checksum(Encoding.ASCII.GetBytes("Wikipedia")));
    }
}
