using ylands.persistence;
using System.Xml;

namespace ylands
{
	public partial struct BlueprintReference
	{
		private static XmlSerializer Serialize_Custom_1 = null;
		private static XmlDeserializer Deserialize_Custom_1 = null;


		/// <summary>
		/// Gets a custom XmlCodec for serialization of this object
		/// </summary>
		/// <returns>A XmlCodec with the serializer and deserializer for this object</returns>
		private static XmlCodec GetCustomXmlCodec()
		{
			return new XmlCodec
			{
				Writer = new XmlSerializer((obj, writer) => Write(writer, (BlueprintReference)obj)),
				Reader = new XmlDeserializer((reader, Context) => Read(reader))
			};
		}


		/// <summary>
		/// Saves this instance into an XmlWriter, to be loaded later using Read
		/// </summary>
		public static void Write(XmlWriter writer, BlueprintReference pref)
		{
			// Stored as the blueprint path, not the ID; an invalid reference is written as an
			// empty string.
			writer.WriteValue(pref.IsValid ? pref.Path : string.Empty);
		}

		
		/// <summary>
		/// Creates a instance from an XmlReader, being in the Start Element of this object
		/// </summary>
		public static BlueprintReference Read(XmlReader reader)
		{
			// An empty value is read back as a default reference, mirroring how Write stores
			// invalid ones.
			string value = reader.ReadContentAsString();
			if (!string.IsNullOrEmpty(value))
				return BlueprintCache.Register(value);

			return new BlueprintReference();
		}
	}
}
