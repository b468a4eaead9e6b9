using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ylands;

using Debug = UnityEngine.Debug;
using DBG = UnityEngine.Debug;

namespace ylands.persistence
{
	/// <summary>
	/// Layout: magic, three header ints, header size, segment count, an offset table, one table
	/// entry per segment, then the segment data.
	/// </summary>
	public static class SegmentedFile
	{
		public enum RestoreFailCause { UNRECOGNIZED_FORMAT, CORRUPTED }
		public class RestoreFailedException : Exception
		{
			public readonly RestoreFailCause Cause;
			public RestoreFailedException(RestoreFailCause cause) : base(cause.ToString()) { Cause = cause; }
			public RestoreFailedException(RestoreFailCause cause, Exception inner) : base(cause.ToString(), inner) { Cause = cause; }
		}

		/// <summary>
		/// The first eight bytes of every file; anything else is rejected as an unrecognized
		/// format.
		/// </summary>
		const ulong MAGIC = 16339250081187532773UL;
		const int kMagicVersion = 1;
		/// <summary>
		/// Eight bytes of magic plus five ints (three header fields, header size, segment count),
		/// which is 28 bytes.
		/// </summary>
		const int kFixedHeaderSize = 8 + 4 * (3 + 1 + 1);


		/// <summary>
		/// A strongly-typed structure that represents the global block of model header data.
		/// </summary>
		public struct HeaderData
		{
			public int _1, _2, _3;
		}

		/// <summary>
		/// An iterface fot teh formal segment writer paradigm.
		/// With the formal segment writer, the file itself is self-describing. All of the the file layout logic is internally coded by this class.
		/// The interface defines a client interface, where each multicontent fragment to be contained in the file, shall provide an instance
		/// that implements the interface.
		/// </summary>
		public interface ISegmentSource
		{
			/// <summary>
			/// The segment IDs must be unique for every file.
			/// </summary>
			string ID { get; }
			/// <summary>
			/// The meta-data given in the header as int64: That way, the file can be indexed/queried without iterating and deserializing every segment.
			/// </summary>
			long MetaData { get; }
			/// <summary>
			/// Writes the current segment content into the file.
			/// </summary>
			void WriteBytes(BinarySerializer bs);
		}


		/// <summary>
		/// Reads a file from disk and parses its segment structure, but doesn't actually read the segment contents.
		/// This is much faster with huge data files.
		/// </summary>
		public static Image ReadHeader(FileStream inStream)
		{
			// Reads only the fixed part first, because the full header size is stored inside it.
			var data = ReadFirstBytes(inStream, kFixedHeaderSize);
			var reader = new BinaryDeserializer();
			reader.Reset(data, 0);

			var header = default(HeaderData);
			int segmentCount, headerSize;
			ReadFixedHeader(reader, out header, out segmentCount, out headerSize);

			// The header size covers the fixed part and the table of contents, so this read stops
			// before the segment data.
			if (headerSize > 0)
			{
				data = ReadFirstBytes(inStream, headerSize);
				// The base is set to kFixedHeaderSize so the reader continues right after the
				// fixed part it has already parsed.
				reader.Reset(data, kFixedHeaderSize);

				// No data array is passed, so the segments come back without data and
				// PatchSegmentData must fill it in later.
				var segs = ReadSegmentDescriptions(reader, 0, segmentCount, null);
				return new Image(header, segs);
			}
			else
			{
				// discouraged if you have special footer sizes.

				var arr = ReadFirstBytes(inStream, (int) inStream.Length);
				// Without a header size the whole file is loaded and parsed the usual way.
				return FromBytes(arr);
			}
		}

		public static void PatchSegmentData(FileStream stream, Image header)
		{
			// Only the first segment is checked, because all segments share one buffer or none.
			if (header.Segments.Length > 0 && header.Segments[0]._data == null)
			{
				// Every segment points into the same whole-file array, since its start offsets are
				// counted from the file start.
				byte[] arr = ReadFirstBytes(stream, (int) stream.Length);
				foreach (var seg in header.Segments)
					seg._data = arr;
			}
		}

		static byte[] ReadFirstBytes(FileStream stream, int nBytes)
		{
			stream.Seek(0, SeekOrigin.Begin);
			// A short stream throws before any read, so a truncated file fails early.
			if (stream.Length < nBytes) throw new Exception("not enough bytes in stream");

			int pos = 0;
			var arr = new byte[nBytes];
			// Stream.Read may return fewer bytes than asked for, so the loop keeps reading until
			// the array is full.
			while (pos != arr.Length)
			{
				var read = stream.Read(arr, pos, arr.Length - pos);
				pos += read;
			}

			return arr;
		}

		static void ReadFixedHeader(BinaryDeserializer reader, out HeaderData header, out int segmentCount, out int headerSize)
		{
			// Checks the length before the magic, so a short buffer fails as an unrecognized
			// format rather than a read error.
			if (reader.RemainingBytes < kFixedHeaderSize || reader.ReadULong() != SegmentedFile.MAGIC)
				throw new RestoreFailedException(RestoreFailCause.UNRECOGNIZED_FORMAT);

			header._1 = reader.ReadInt();
			header._2 = reader.ReadInt();
			header._3 = reader.ReadInt();
			headerSize = reader.ReadInt();
			segmentCount = reader.ReadInt();
		}

		/// <summary>
		/// zeroIndex is where the image starts in the buffer; every stored position is relative to
		/// it.
		/// </summary>
		static Image.Segment[] ReadSegmentDescriptions(BinaryDeserializer reader, int zeroIndex, int blockCount, byte[] imageArray)
		{
			Image.Segment[] segs = new Image.Segment[blockCount];
			for (int i = 0; i < blockCount; i++)
			{
				// Each offset-table int points to this segment's table entry: start, size,
				// metadata, then the name.
				int pos = reader.ReadInt();
				int start = reader.ReadInt(pos + zeroIndex);
				int size = reader.ReadInt(pos + 4 + zeroIndex);
				// Bounds are checked only when the data buffer is known.
				if (imageArray != null && size + start + zeroIndex > imageArray.Length)
					throw new RestoreFailedException(RestoreFailCause.CORRUPTED);

				long meta = reader.ReadLong(pos + 8 + zeroIndex);
				int consumed;
				string name = reader.ReadString(pos + 16 + zeroIndex, out consumed);
				segs[i] = new Image.Segment(name, meta, start + zeroIndex, size, imageArray);
			}

			return segs;
		}

		/// <summary>
		/// Any failure other than RestoreFailedException is logged and rethrown as CORRUPTED with
		/// the cause inside it.
		/// </summary>
		public static Image FromBytes(byte[] data, int offset = 0)
		{
			try
			{
				var reader = new BinaryDeserializer(data, offset);

				HeaderData header = default(HeaderData);
				int segmentCount, headerSize;
				ReadFixedHeader(reader, out header, out segmentCount, out headerSize);

				var segs = ReadSegmentDescriptions(reader, offset, segmentCount, data);
				return new Image(header, segs);
			}
			catch (RestoreFailedException)
			{
				throw;
			}
			catch (Exception x)
			{
				Debug.LogException(x);
				throw new RestoreFailedException(RestoreFailCause.CORRUPTED, x);
			}
		}

		public class Image
		{
			public HeaderData Header;
			public readonly Segment[] Segments;
			public Image(HeaderData header, Segment[] segments)
			{
				Header = header;
				Segments = segments;
			}

			/// <summary>
			/// Compares names with ordinal equality and returns null when no segment matches; id
			/// must not be null.
			/// </summary>
			public Segment GetSegment(string id)
			{
				for (int i = 0; i < Segments.Length; i++)
					if (id.Equals(Segments[i].Name))
						return Segments[i];

				return null;
			}

			public class Segment
			{
				public readonly string Name;
				public readonly long MetaData;
				int _start, _length;
				/// <summary>
				/// Public so PatchSegmentData can attach the file buffer after ReadHeader.
				/// </summary>
				public byte[] _data;

				public Segment(string name, long meta, int start, int length, byte[] data)
				{
					Name = name;
					MetaData = meta;
					_start = start;
					_length = length;
					_data = data;
				}

				public ArraySegment<byte> Data { get { return new ArraySegment<byte>(_data, _start, _length); } }
			}
		}


		/// <summary>
		/// A formal file writer.
		/// </summary>
		public class Writer
		{
			public HeaderData Header = new HeaderData();
			public List<ISegmentSource> Segments = new List<ISegmentSource>();

			public byte[] StoreToMemory()
			{
				var buf = new BinarySerializer();
				StoreToMemory(buf);
				return buf.Bytes;
			}

			/// <summary>
			/// Reserved slots are written first and filled in afterwards, since offsets and sizes
			/// are known only once the data is written.
			/// </summary>
			public void StoreToMemory(BinarySerializer bs)
			{
				bs.Write(MAGIC);
				bs.Write(Header._1);
				bs.Write(Header._2);
				bs.Write(Header._3);
				// This slot later gets the header size, the position where segment data begins.
				int backref1 = bs.Position;
				bs.Reserve(4);

				// dirext of toc
				bs.Write(Segments.Count);
				int backref2 = bs.Position;
				// One int per segment, pointing to that segment's table entry.
				bs.Reserve(4 * Segments.Count);

				// table of contents
				int[] backrefs2 = new int[Segments.Count];
				int[] positions2 = new int[Segments.Count];
				int[] sizes2 = new int[Segments.Count];
				int i;
				for (i = 0; i < Segments.Count; i++)
				{
					backrefs2[i] = bs.Position;
					// Placeholders for the start and size; they are overwritten in the last loop.
					bs.Write(-1);
					bs.Write(-1);
					bs.Write(Segments[i].MetaData);
					bs.Write(Segments[i].ID);
				}

				// Records the header size so ReadHeader can load the fixed part and the table
				// without the segment data.
				bs.WriteAt(backref1, bs.Position);

				// segment data
				for (i = 0; i < Segments.Count; i++)
				{
					var pos = positions2[i] = bs.Position;
					Segments[i].WriteBytes(bs);
					// The size is whatever WriteBytes added to the stream.
					sizes2[i] = bs.Position - pos;
				}

				for (i = 0; i < Segments.Count; i++)
				{
					bs.WriteAt(backref2 + i * 4, backrefs2[i]);
					bs.WriteAt(backrefs2[i] + 0, positions2[i]);
					bs.WriteAt(backrefs2[i] + 4, sizes2[i]);
				}
			}

			public void StoreToFile(string path)
			{
				File.WriteAllBytes(path, StoreToMemory());
			}
		}
	}
}
