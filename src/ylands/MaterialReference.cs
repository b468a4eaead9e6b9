/*
 * Wraps an asset ID as a material handle that converts implicitly to and from the ID, and to a
 * Unity material looked up in MaterialCache. Equality and hashing depend on the ID alone. In XML
 * the handle is stored as the cached material path, and reading registers that path with the cache
 * again.
 */
using System;
using ylands.persistence;
using System.Xml;

namespace ylands
{
	public struct MaterialReference : IEquatable<MaterialReference>
	{
		public AssetID ID;

		public MaterialReference(AssetID id)
		{
			ID = id;
		}

		public static implicit operator MaterialReference(AssetID id)
		{
			return new MaterialReference(id);
		}

		public static implicit operator AssetID(MaterialReference pr)
		{
			return pr.ID;
		}

		public static implicit operator UnityEngine.Material(MaterialReference pr)
		{
			return pr.Material;
		}

		public bool IsValid {
			get {
				return ID.IsValid;
			}
		}

		public UnityEngine.Material Material {
			get {
				// An invalid ID gives null without consulting the cache.
				return ID.IsValid ? MaterialCache.Get(ID)._2 : null;
			}
		}

		public string Path {
			get {
				return MaterialCache.Get(ID)._1;
			}
		}

		public override int GetHashCode() {
			return (int)ID;
		}

		public override bool Equals(object obj) {
			if (obj is MaterialReference) {
				return Equals((MaterialReference)obj);
			}
			return false;
		}

		public bool Equals(MaterialReference other) {
			return ID.Equals(other.ID);
		}

		public static bool operator ==(MaterialReference a, MaterialReference b) {
			return a.Equals(b);
		}

		public static bool operator !=(MaterialReference a, MaterialReference b) {
			return !(a == b);
		}

		static XmlSerializer s_writer;
		static XmlDeserializer s_reader;

		static XmlCodec GetCustomXmlCodec() {
			// The writer casts the boxed object back to this struct, and the reader ignores its
			// second argument.
			return new XmlCodec {
				Writer = new XmlSerializer((obj, writer) => Write(writer, (MaterialReference)obj)),
				Reader = new XmlDeserializer((reader, _) => Read(reader))
			};
		}

		public static void Write(XmlWriter writer, MaterialReference pref) {
			if (pref.IsValid) {
				writer.WriteValue(pref.Path);
			} else {
				// An invalid handle is written as an empty string, which Read turns into the
				// default handle.
				writer.WriteValue("");
			}
		}

		public static MaterialReference Read(XmlReader reader) {
			string path = reader.ReadContentAsString();
			if (!string.IsNullOrEmpty(path)) {
				// Registering the path turns the text back into a handle, so Write then Read keeps
				// the same material.
				return MaterialCache.Register(path);
			}
			return default(MaterialReference);
		}
	}
}
