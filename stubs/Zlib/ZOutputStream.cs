// Stand-in for the zlib plugin's ZOutputStream: a write-only stream that deflates (given a level)
// or inflates (given true) what is written to it into the stream under it, through DotNetZip.
using System;
using System.IO;
using Ionic.Zlib;

public class ZOutputStream : Stream
{
    /// <summary>
    /// The stream under it stays open when this stub is disposed (both constructors pass true for
    /// leaveOpen), unlike the plugin's ZOutputStream, whose Close also closes that stream.
    /// </summary>
    readonly ZlibStream m_Stream;

    public ZOutputStream(Stream output, int level)
    {
        m_Stream = new ZlibStream(output, CompressionMode.Compress, (CompressionLevel)level, true);
    }

    public ZOutputStream(Stream output, bool decompress)
    {
        m_Stream = new ZlibStream(output, decompress ? CompressionMode.Decompress : CompressionMode.Compress, true);
    }

    public int FlushMode
    {
        get { return (int)m_Stream.FlushMode; }
        set { m_Stream.FlushMode = (FlushType)value; }
    }

    public override void Write(byte[] buffer, int offset, int count) { m_Stream.Write(buffer, offset, count); }
    public override void Flush() { m_Stream.Flush(); }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            m_Stream.Dispose();
        base.Dispose(disposing);
    }

    public override bool CanRead { get { return false; } }
    public override bool CanSeek { get { return false; } }
    public override bool CanWrite { get { return true; } }
    public override long Length { get { throw new NotSupportedException(); } }
    public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
    public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
    public override void SetLength(long value) { throw new NotSupportedException(); }
}
