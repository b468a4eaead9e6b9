using System;
using TerrainEngine;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	/// <summary>
	/// A prefab registered in a PrefabRegistry, by its id there. The default value is no prefab.
	/// </summary>
	public struct PrefabReference : IEquatable<PrefabReference>
	{
		readonly PrefabRegistry _registry;
		public readonly int _id;

		public static readonly PrefabReference INVALID = default(PrefabReference);

		public PrefabReference(PrefabRegistry registry, int id)
		{
			_registry = registry;
			_id = id;
		}

		public int InternalID
		{
			get { return _id; }
		}

		public bool IsValid
		{
			get { return _registry != null && _registry.IsValid(_id); }
		}

		/// <summary>
		/// The prefab's resource path.
		/// </summary>
		public string Name
		{
			get { return _registry != null ? _registry.GetPath(_id) : null; }
		}

		public GameObject Prefab
		{
			get { return _registry != null ? _registry.GetPrefab(_id) : null; }
		}

		/// <summary>
		/// The pool of instances of the prefab.
		/// </summary>
		public GameObjectPoolInfo Pool
		{
			get { return _registry != null ? _registry.GetPool(_id) : null; }
		}

		/// <summary>
		/// In definitions a prefab is written as its resource path and registered with the definitions' prefab
		/// registry when read.
		/// </summary>
		public static XmlCodec GetCustomXmlCodec()
		{
			return new XmlCodec
			{
				Writer = (obj, writer) => writer.WriteString(((PrefabReference)obj).Name ?? string.Empty),
				Reader = (reader, context) =>
				{
					string path = reader.ReadContentAsString();
					return path.Length == 0 ? INVALID : context.DB.PrefabDb.AddResourcePrefab(path, false);
				},
			};
		}

		public bool Equals(PrefabReference other)
		{
			return _id == other._id && _registry == other._registry;
		}

		public static bool operator ==(PrefabReference a, PrefabReference b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(PrefabReference a, PrefabReference b)
		{
			return !a.Equals(b);
		}

		public override bool Equals(object obj)
		{
			return obj is PrefabReference && Equals((PrefabReference)obj);
		}

		public override int GetHashCode()
		{
			return _id;
		}

		public override string ToString()
		{
			return Name ?? "(no prefab)";
		}
	}
}
