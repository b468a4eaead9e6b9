/*
 * A cursor over a byte array: the sequential reads advance Position and are bounded by _end, while
 * the static helpers and the positional reads take an index directly. Need guards every sequential
 * read, throwing IndexOutOfRangeException before any byte is touched. The static and positional
 * reads skip that check and rely only on the array's own bounds. Multi-byte values go through the
 * Blob32 and Blob64 types, the same ones the serializer fills, so bytes are read back in the order
 * they were written. Reset rebinds one instance to a new buffer.
 */
using System;
using System.Text;
using UnityEngine;

namespace ylands.persistence
{
	/// <summary>
	/// Reads what BinarySerializer wrote, from a byte array starting at a position. The positional reads
	/// (ReadInt(pos), ReadLong(pos), ReadString(pos, out consumed)) take an index into the array and leave
	/// Position where it is.
	/// </summary>
	public class BinaryDeserializer
	{
		byte[] _data;
		/// <summary>
		/// Exclusive limit of the readable bytes: the array length after Reset(byte[]), or Offset
		/// plus Count after Reset(ArraySegment).
		/// </summary>
		int _end;

		/// <summary>
		/// Index of the next byte to read in the array.
		/// </summary>
		public int Position;

		public BinaryDeserializer()
		{
			// _end stays 0 here, so any sequential read throws until Reset is called.
			_data = EmptyArray<byte>.Instance;
		}

		public BinaryDeserializer(byte[] data, int offset = 0)
		{
			Reset(data, offset);
		}

		public BinaryDeserializer(ArraySegment<byte> data)
		{
			Reset(data);
		}

		public void Reset(byte[] data, int offset = 0)
		{
			_data = data;
			// The offset only moves the start; a 100-byte array reset at offset 28 leaves 72
			// RemainingBytes.
			_end = data.Length;
			Position = offset;
		}

		public void Reset(ArraySegment<byte> data)
		{
			// A default segment has a null Array and a Count of 0, so _end becomes 0 and reads
			// fail in Need instead of on a null array.
			_data = data.Array ?? EmptyArray<byte>.Instance;
			_end = data.Offset + data.Count;
			Position = data.Offset;
		}

		public int RemainingBytes { get { return _end - Position; } }

		public static Blob32 Read32(byte[] data, int offset)
		{
			Blob32 b = default(Blob32);
			b._1 = data[offset];
			b._2 = data[offset + 1];
			b._3 = data[offset + 2];
			b._4 = data[offset + 3];
			return b;
		}

		static Blob64 Read64(byte[] data, int offset)
		{
			Blob64 b = default(Blob64);
			b._1 = Read32(data, offset);
			b._2 = Read32(data, offset + 4);
			return b;
		}

		public static int ReadInt(byte[] data, int offset)
		{
			return Read32(data, offset).s32;
		}

		public static Vector2 ReadVector2(byte[] data, int offset)
		{
			return new Vector2(Read32(data, offset).f32, Read32(data, offset + 4).f32);
		}

		void Need(int count)
		{
			// With Position 10 and _end 12, asking for 4 bytes gives 14 > 12 and throws.
			if (Position + count > _end)
				throw new IndexOutOfRangeException(string.Format("reading {0} bytes at {1} past the end {2}", count, Position, _end));
		}

		Blob32 Read32()
		{
			Need(4);
			Blob32 b = Read32(_data, Position);
			Position += 4;
			return b;
		}

		Blob64 Read64()
		{
			Need(8);
			Blob64 b = Read64(_data, Position);
			Position += 8;
			return b;
		}

		public bool ReadBool()
		{
			return ReadByte() != 0;
		}

		public byte ReadByte()
		{
			Need(1);
			return _data[Position++];
		}

		public short ReadShort()
		{
			return (short)ReadUShort();
		}

		public ushort ReadUShort()
		{
			Need(2);
			// The low byte comes first, the same order BinarySerializer.Write(ushort) writes.
			ushort value = (ushort)(_data[Position] | (_data[Position + 1] << 8));
			Position += 2;
			return value;
		}

		public int ReadInt()
		{
			return Read32().s32;
		}

		public int ReadInt(int position)
		{
			// Neither checks against _end nor moves Position.
			return Read32(_data, position).s32;
		}

		public uint ReadUInt()
		{
			return Read32().u32;
		}

		public long ReadLong()
		{
			return Read64().s64;
		}

		public long ReadLong(int position)
		{
			return Read64(_data, position).s64;
		}

		public ulong ReadULong()
		{
			return Read64().u64;
		}

		public float ReadFloat()
		{
			return Read32().f32;
		}

		public string ReadString()
		{
			int consumed;
			string value = ReadString(Position, out consumed);
			Position += consumed;
			return value;
		}

		/// <summary>
		/// Reads the string stored at position; consumed is the number of bytes it takes, length included.
		/// </summary>
		public string ReadString(int position, out int consumed)
		{
			int length = Read32(_data, position).s32;
			// The writer stores -1 for a null string; any negative length yields null and uses
			// only the 4 length bytes.
			if (length < 0)
			{
				consumed = 4;
				return null;
			}
			// For position 40 and length 10, the text fills bytes 44 to 53, so _end must be at
			// least 54.
			if (position + 4 + length > _end)
				throw new IndexOutOfRangeException("string past the end of the data");
			consumed = 4 + length;
			return Encoding.UTF8.GetString(_data, position + 4, length);
		}

		public byte[] ReadByteArray()
		{
			int length = ReadByteArrayLength();
			// A negative length is how the writer marks a null array.
			if (length < 0)
				return null;
			byte[] value = new byte[length];
			ReadByteArrayData(length, value, 0);
			return value;
		}

		public int ReadByteArrayLength()
		{
			return ReadInt();
		}

		/// <summary>
		/// Copies the next count bytes into buffer at offset.
		/// </summary>
		public void ReadByteArrayData(int count, byte[] buffer, int offset)
		{
			Need(count);
			Buffer.BlockCopy(_data, Position, buffer, offset, count);
			Position += count;
		}

		/// <summary>
		/// The next count bytes, without a copy and without moving Position.
		/// </summary>
		public ArraySegment<byte> PeekArrayData(int count)
		{
			Need(count);
			// Position is unchanged, so the caller must skip the bytes itself, for example by
			// adding count to Position.
			return new ArraySegment<byte>(_data, Position, count);
		}

		public Guid ReadGuid()
		{
			Need(16);
			byte[] bytes = new byte[16];
			Buffer.BlockCopy(_data, Position, bytes, 0, 16);
			Position += 16;
			// The 16 bytes are in the layout of Guid.ToByteArray, which is how BinarySerializer
			// writes a Guid.
			return new Guid(bytes);
		}

		public DateTime ReadDateTime()
		{
			// FromBinary reverses the ToBinary value that the writer stores, and it keeps the
			// DateTime's Kind.
			return DateTime.FromBinary(ReadLong());
		}

		public Vector2 ReadVector2()
		{
			// x is read into a local first so it comes before y, the order the writer uses.
			float x = ReadFloat();
			return new Vector2(x, ReadFloat());
		}

		public Vector3 ReadVector3()
		{
			float x = ReadFloat();
			float y = ReadFloat();
			return new Vector3(x, y, ReadFloat());
		}

		public Quaternion ReadQuat()
		{
			float x = ReadFloat();
			float y = ReadFloat();
			float z = ReadFloat();
			return new Quaternion(x, y, z, ReadFloat());
		}

		public VectorI2 ReadVectorI2()
		{
			int x = ReadInt();
			return new VectorI2(x, ReadInt());
		}

		public VectorI3 ReadVectorI3()
		{
			int x = ReadInt();
			int y = ReadInt();
			return new VectorI3(x, y, ReadInt());
		}
	}
}
