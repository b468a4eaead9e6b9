/*
 * Holds a blueprint's name, author id, author nick and world id, and converts them to and from
 * bytes. ToBytes writes the four fields in that order and FromBytes reads them back in the same
 * order, so a change to one needs the same change to the other. The default constructor marks an
 * unset header with the name "INVALID" and an empty Guid.
 */
using System;
using ylands.persistence;

namespace ylands
{
	public class BlueprintHeader
	{
		private string m_Name;

		private string m_AuthorSelrovelId;

		private string m_AuthorNick;

		private Guid m_WorldId;

		public string Name
		{
			get
			{
				return m_Name;
			}
		}

		public Guid WorldId
		{
			get
			{
				return m_WorldId;
			}
		}

		public BlueprintHeader()
		{
			m_Name = "INVALID";
			m_AuthorSelrovelId = string.Empty;
			m_AuthorNick = string.Empty;
			m_WorldId = Guid.Empty;
		}

		/// <summary>
		/// scenarioId is stored as the header's WorldId.
		/// </summary>
		public BlueprintHeader(string name, string authorSelrovelId, string authorNick, Guid scenarioId)
		{
			m_Name = name;
			m_AuthorSelrovelId = authorSelrovelId;
			m_AuthorNick = authorNick;
			m_WorldId = scenarioId;
		}

		internal byte[] ToBytes()
		{
			BinarySerializer binarySerializer = new BinarySerializer();
			binarySerializer.Write(m_Name);
			binarySerializer.Write(m_AuthorSelrovelId);
			binarySerializer.Write(m_AuthorNick);
			binarySerializer.Write(m_WorldId);
			return binarySerializer.Bytes;
		}

		internal void FromBytes(ArraySegment<byte> arraySegment)
		{
			BinaryDeserializer binaryDeserializer = new BinaryDeserializer(arraySegment);
			m_Name = binaryDeserializer.ReadString();
			m_AuthorSelrovelId = binaryDeserializer.ReadString();
			m_AuthorNick = binaryDeserializer.ReadString();
			m_WorldId = binaryDeserializer.ReadGuid();
		}
	}
}
