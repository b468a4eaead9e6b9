// Stand-in for the Unity.IO.Compression plugin's CompressionMode: the framework's values.
namespace Unity.IO.Compression
{
    public enum CompressionMode
    {
        Decompress = 0,
        Compress = 1,
    }
}
