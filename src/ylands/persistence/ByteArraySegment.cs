using System;

namespace ylands.persistence
{
	/// <summary>
	/// A segment of a SegmentedFile holding one block of bytes, stored as an int length (-1 for none) followed by
	/// the bytes. With bCompressOnWrite the bytes are deflated when written; the segment's MetaData (1 for
	/// compressed, 0 for plain) tells a reader which form it holds.
	/// </summary>
	public class ByteArraySegment : SegmentedFile.ISegmentSource
	{
		public ArraySegment<byte> _ByteData;
		public bool bCompressOnWrite;

		/// <summary>
		/// True when _ByteData holds compressed bytes (as restored from a compressed segment).
		/// </summary>
		bool _compressed;

		readonly string _id;

		public ByteArraySegment(string id)
		{
			_id = id;
		}

		public string ID { get { return _id; } }

		public long MetaData { get { return (_compressed || bCompressOnWrite) ? 1 : 0; } }

		public virtual void WriteBytes(BinarySerializer bs)
		{
			if (bCompressOnWrite && !_compressed && _ByteData.Array != null)
				bs.Write(BinaryUtil.Compress(_ByteData, 5));
			else
				bs.Write(_ByteData);
		}

		/// <summary>
		/// Takes the bytes of a segment read from a file; a missing segment leaves no data.
		/// </summary>
		public void Restore(SegmentedFile.Image.Segment segment)
		{
			_ByteData = default(ArraySegment<byte>);
			_compressed = false;
			if (segment == null)
				return;

			ArraySegment<byte> data = segment.Data;
			int count = BinaryDeserializer.ReadInt(data.Array, data.Offset);
			if (count >= 0)
			{
				_ByteData = new ArraySegment<byte>(data.Array, data.Offset + 4, count);
				_compressed = segment.MetaData == 1;
			}
		}

		public void SetUncompressedBytes(ArraySegment<byte> bytes)
		{
			_ByteData = bytes;
			_compressed = false;
		}

		public ArraySegment<byte> GetUncompressedBytes()
		{
			if (_ByteData.Array == null)
				return new ArraySegment<byte>(EmptyArray<byte>.Instance);
			if (_compressed)
				return new ArraySegment<byte>(BinaryUtil.Decompress(_ByteData));
			return _ByteData;
		}
	}
}
