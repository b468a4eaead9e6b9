/*
 * Holds a durability loss as a type plus a byte amount, compares instances by both fields, and
 * converts them to and from XML as two child elements, type then value. GetCustomXmlCodec wraps
 * Write and Read as delegates so a codec can handle the struct as a boxed object.
 */
using UnityEngine;
using System;
using ylands.persistence;
using System.Xml;

namespace ylands
{
	[DataVersion(-1)]
	public struct DurabilityLoss : IEquatable<DurabilityLoss>
	{
		public DurabilityLossType Type;

		public byte Value;

		static XmlSerializer cachedSerializer;

		static XmlDeserializer cachedDeserializer;

		public override bool Equals(object obj)
		{
			if (obj is DurabilityLoss)
				return Equals((DurabilityLoss)obj);

			return false;
		}

		public bool Equals(DurabilityLoss dl)
		{
			// Equal only when amount and type both match.
			if (Value == dl.Value)
				return Type == dl.Type;

			return false;
		}

		public static bool operator ==(DurabilityLoss a, DurabilityLoss b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(DurabilityLoss a, DurabilityLoss b)
		{
			return !(a == b);
		}

		private static XmlCodec GetCustomXmlCodec()
		{
			XmlSerializer serializer = (object obj, XmlWriter writer) =>
			{
				// The codec passes boxed objects, so any other boxed type would throw an invalid
				// cast here.
				DurabilityLoss.Write(writer, (DurabilityLoss)obj);
			};

			XmlDeserializer deserializer = (XmlReader reader, Context _) => { return (object)DurabilityLoss.Read(reader); };

			XmlCodec codec = new XmlCodec { Writer = serializer, Reader = deserializer };
			return codec;
		}

		public static void Write(XmlWriter writer, DurabilityLoss dl)
		{
			// The enum is stored by name, so Read parses names rather than numbers.
			XmlUtil.WriteSingleValueElem(writer, "type", dl.Type.ToString());
			XmlUtil.WriteSingleValueElem(writer, "value", dl.Value.ToString());
		}

		public static DurabilityLoss Read(XmlReader reader)
		{
			var result = new DurabilityLoss();
			// Elements must be read in Write's order: type first, then value.
			string typeName = reader.ReadElementContentAsString();
			result.Type = EnumUtil.FromName<DurabilityLossType>(typeName);
			// In an unchecked context, an int above 255 keeps only its low byte, so 300 becomes
			// 44.
			result.Value = (byte)reader.ReadElementContentAsInt();
			return result;
		}

	}
}
