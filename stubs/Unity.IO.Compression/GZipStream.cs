// Stand-in for the Unity.IO.Compression plugin's GZipStream: the framework's own gzip stream.
using System.IO;

namespace Unity.IO.Compression
{
    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen)
            : base(stream, (System.IO.Compression.CompressionMode)mode, leaveOpen)
        {
        }
    }
}
