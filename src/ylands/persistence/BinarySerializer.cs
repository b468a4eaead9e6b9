using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ylands.persistence
{
	/// <summary>
	/// Writes values little-endian into a growing byte list. Strings and byte arrays are stored as an int length
	/// (-1 for null) followed by their bytes; BinaryDeserializer reads the same layout.
	/// </summary>
	public class BinarySerializer
	{
		public List<byte> _bytes = new List<byte>();

		/// <summary>
		/// The write position, which is the number of bytes written so far.
		/// </summary>
		public int Position { get { return _bytes.Count; } }

		/// <summary>
		/// A copy of the written bytes.
		/// </summary>
		public byte[] Bytes { get { return _bytes.ToArray(); } }

		/// <summary>
		/// The written bytes without a copy; valid until the next write.
		/// </summary>
		public ArraySegment<byte> GetInternalByteArray()
		{
			return new ArraySegment<byte>(ListUtility.GetData(_bytes), 0, _bytes.Count);
		}

		public ArraySegment<byte> GetContentSegment()
		{
			return GetInternalByteArray();
		}

		public void Reset()
		{
			_bytes.Clear();
		}

		/// <summary>
		/// Appends count zero bytes, to be filled in later with WriteAt.
		/// </summary>
		public void Reserve(int count)
		{
			for (int i = 0; i < count; i++)
				_bytes.Add(0);
		}

		public void WriteAt(int position, int value)
		{
			Blob32 b = default(Blob32);
			b.s32 = value;
			_bytes[position] = b._1;
			_bytes[position + 1] = b._2;
			_bytes[position + 2] = b._3;
			_bytes[position + 3] = b._4;
		}

		public void WriteAt(int position, ushort value)
		{
			_bytes[position] = (byte)value;
			_bytes[position + 1] = (byte)(value >> 8);
		}

		/// <summary>
		/// Writes the four bytes of value at offset of a raw buffer.
		/// </summary>
		public static void Write32(Blob32 value, byte[] buffer, int offset)
		{
			buffer[offset] = value._1;
			buffer[offset + 1] = value._2;
			buffer[offset + 2] = value._3;
			buffer[offset + 3] = value._4;
		}

		void Write32(Blob32 value)
		{
			_bytes.Add(value._1);
			_bytes.Add(value._2);
			_bytes.Add(value._3);
			_bytes.Add(value._4);
		}

		void Write64(Blob64 value)
		{
			Write32(value._1);
			Write32(value._2);
		}

		public void Write(bool value)
		{
			_bytes.Add(value ? (byte)1 : (byte)0);
		}

		public void Write(byte value)
		{
			_bytes.Add(value);
		}

		public void Write(sbyte value)
		{
			_bytes.Add((byte)value);
		}

		public void Write(short value)
		{
			Write((ushort)value);
		}

		public void Write(ushort value)
		{
			_bytes.Add((byte)value);
			_bytes.Add((byte)(value >> 8));
		}

		public void Write(int value)
		{
			Blob32 b = default(Blob32);
			b.s32 = value;
			Write32(b);
		}

		public void Write(uint value)
		{
			Blob32 b = default(Blob32);
			b.u32 = value;
			Write32(b);
		}

		public void Write(long value)
		{
			Blob64 b = default(Blob64);
			b.s64 = value;
			Write64(b);
		}

		public void Write(ulong value)
		{
			Blob64 b = default(Blob64);
			b.u64 = value;
			Write64(b);
		}

		public void Write(float value)
		{
			Blob32 b = default(Blob32);
			b.f32 = value;
			Write32(b);
		}

		public void Write(string value)
		{
			if (value == null)
			{
				Write(-1);
				return;
			}
			byte[] data = Encoding.UTF8.GetBytes(value);
			Write(data.Length);
			_bytes.AddRange(data);
		}

		public void Write(byte[] value)
		{
			if (value == null)
			{
				Write(-1);
				return;
			}
			Write(value.Length);
			_bytes.AddRange(value);
		}

		public void Write(ArraySegment<byte> value)
		{
			if (value.Array == null)
			{
				Write(-1);
				return;
			}
			Write(value.Count);
			WriteRawBytes(value);
		}

		/// <summary>
		/// Appends the bytes without a length.
		/// </summary>
		public void WriteRawBytes(ArraySegment<byte> value)
		{
			for (int i = 0; i < value.Count; i++)
				_bytes.Add(value.Array[value.Offset + i]);
		}

		public void Write(Guid value)
		{
			_bytes.AddRange(value.ToByteArray());
		}

		public void Write(DateTime value)
		{
			Write(value.ToBinary());
		}

		public void Write(Vector2 value)
		{
			Write(value.x);
			Write(value.y);
		}

		public void Write(Vector3 value)
		{
			Write(value.x);
			Write(value.y);
			Write(value.z);
		}

		public void Write(Quaternion value)
		{
			Write(value.x);
			Write(value.y);
			Write(value.z);
			Write(value.w);
		}

		public void Write(VectorI2 value)
		{
			Write(value.x);
			Write(value.y);
		}

		public void Write(VectorI3 value)
		{
			Write(value.x);
			Write(value.y);
			Write(value.z);
		}

		public void Write(VectorI4 value)
		{
			Write(value.x);
			Write(value.y);
			Write(value.z);
			Write(value.w);
		}

		public void Write(Yuid value)
		{
			Write(value.Value);
		}

		public void Write(AssetID value)
		{
			Write(value.m_Id);
		}
	}
}
