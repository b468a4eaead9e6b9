using System;
using System.IO;
using System.IO.Compression;

namespace ylands.persistence
{
	/// <summary>
	/// Deflate compression of byte blocks (save segments, terrain changes sent to clients).
	/// </summary>
	public static class BinaryUtil
	{
		/// <summary>
		/// level 0 stores, 1 to 5 compress fast, above 5 compress best.
		/// </summary>
		public static byte[] Compress(ArraySegment<byte> data, int level)
		{
			CompressionLevel compressionLevel = level <= 0 ? CompressionLevel.NoCompression : level <= 5 ? CompressionLevel.Fastest : CompressionLevel.Optimal;
			using (var output = new MemoryStream())
			{
				using (var deflate = new DeflateStream(output, compressionLevel, true))
					deflate.Write(data.Array, data.Offset, data.Count);
				return output.ToArray();
			}
		}

		public static byte[] Decompress(ArraySegment<byte> data)
		{
			using (var input = new MemoryStream(data.Array, data.Offset, data.Count, false))
			using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
			using (var output = new MemoryStream())
			{
				deflate.CopyTo(output);
				return output.ToArray();
			}
		}

		public static ArraySegment<byte> MakeSegment(this byte[] bytes)
		{
			return new ArraySegment<byte>(bytes);
		}
	}
}
