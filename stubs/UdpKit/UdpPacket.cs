// Stand-in for UdpKit.UdpPacket: a growable byte buffer written and read in order, byte-aligned,
// little-endian; what a token or a command writes into it is read back in the same order.
using System;
using System.Text;
using UnityEngine;

namespace UdpKit
{
    public class UdpPacket
    {
        byte[] m_Data;
        int m_Size;

        /// <summary>
        /// Position counts bytes in this stub, whereas UdpKit's UdpPacket counts its read and write
        /// position in bits.
        /// </summary>
        public int Position;

        public UdpPacket() : this(new byte[64], 0) { }

        public UdpPacket(byte[] data, int size)
        {
            m_Data = data;
            m_Size = size;
        }

        public byte[] ByteBuffer { get { return m_Data; } }
        public int Size { get { return m_Size; } }
        public bool CanRead() { return Position < m_Size; }

        public byte[] ToArray()
        {
            byte[] result = new byte[m_Size];
            Buffer.BlockCopy(m_Data, 0, result, 0, m_Size);
            return result;
        }

        void Ensure(int count)
        {
            if (Position + count > m_Data.Length)
                Array.Resize(ref m_Data, Math.Max(m_Data.Length * 2, Position + count));
        }

        void Put(ulong value, int bytes)
        {
            Ensure(bytes);
            for (int i = 0; i < bytes; i++)
                m_Data[Position++] = (byte)(value >> (8 * i));
            m_Size = Math.Max(m_Size, Position);
        }

        ulong Take(int bytes)
        {
            if (Position + bytes > m_Size)
                throw new IndexOutOfRangeException("read past the end of the packet");
            ulong value = 0;
            for (int i = 0; i < bytes; i++)
                value |= (ulong)m_Data[Position++] << (8 * i);
            return value;
        }

        /// <summary>
        /// A bool takes a whole byte here, while UdpKit's packet packs it into a single bit, so the
        /// bytes this stub writes are not laid out as UdpKit lays them out.
        /// </summary>
        public void WriteBool(bool value) { Put(value ? 1UL : 0UL, 1); }
        public bool ReadBool() { return Take(1) != 0; }
        public void WriteByte(byte value) { Put(value, 1); }
        public byte ReadByte() { return (byte)Take(1); }
        public void WriteShort(short value) { Put((ushort)value, 2); }
        public short ReadShort() { return (short)Take(2); }
        public void WriteUShort(ushort value) { Put(value, 2); }
        public ushort ReadUShort() { return (ushort)Take(2); }
        public void WriteInt(int value) { Put((uint)value, 4); }
        public int ReadInt() { return (int)Take(4); }
        public void WriteUInt(uint value) { Put(value, 4); }
        public uint ReadUInt() { return (uint)Take(4); }
        public void WriteULong(ulong value) { Put(value, 8); }
        public ulong ReadULong() { return Take(8); }

        public void WriteFloat(float value) { WriteInt(BitConverter.ToInt32(BitConverter.GetBytes(value), 0)); }
        public float ReadFloat() { return BitConverter.ToSingle(BitConverter.GetBytes(ReadInt()), 0); }

        public void WriteVector3(Vector3 value) { WriteFloat(value.x); WriteFloat(value.y); WriteFloat(value.z); }
        public Vector3 ReadVector3() { return new Vector3(ReadFloat(), ReadFloat(), ReadFloat()); }
        public void WriteQuaternion(Quaternion value) { WriteFloat(value.x); WriteFloat(value.y); WriteFloat(value.z); WriteFloat(value.w); }
        public Quaternion ReadQuaternion() { return new Quaternion(ReadFloat(), ReadFloat(), ReadFloat(), ReadFloat()); }

        public void WriteString(string value)
        {
            WriteBool(value != null);
            if (value == null)
                return;
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteInt(bytes.Length);
            WriteByteArray(bytes, 0, bytes.Length);
        }

        public string ReadString()
        {
            if (!ReadBool())
                return null;
            return Encoding.UTF8.GetString(ReadByteArray(ReadInt()));
        }

        public void WriteByteArray(byte[] value, int offset, int count)
        {
            Ensure(count);
            Buffer.BlockCopy(value, offset, m_Data, Position, count);
            Position += count;
            m_Size = Math.Max(m_Size, Position);
        }

        public byte[] ReadByteArray(int count)
        {
            if (Position + count > m_Size)
                throw new IndexOutOfRangeException("read past the end of the packet");
            byte[] result = new byte[count];
            Buffer.BlockCopy(m_Data, Position, result, 0, count);
            Position += count;
            return result;
        }

    
    }
}
