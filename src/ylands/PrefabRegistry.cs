using System.Collections.Generic;
using Base.Assets;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// The prefabs that definitions and entities use, each by a small id given in order of registration (0 is no
	/// prefab), so that the id can stand for the prefab in replication. A prefab is loaded from its resource path
	/// when first needed.
	/// </summary>
	public class PrefabRegistry
	{
		class Entry
		{
			public string Path;
			public GameObject Prefab;
			public GameObjectPoolInfo Pool;
		}

		readonly List<Entry> _entries = new List<Entry> { null };
		readonly Dictionary<string, int> _pathToId = new Dictionary<string, int>();

		/// <summary>
		/// The reference to the prefab at the resource path, registering the path when it is new.
		/// </summary>
		public PrefabReference AddResourcePrefab(string path, bool persist)
		{
			int id;
			if (!_pathToId.TryGetValue(path, out id))
			{
				id = _entries.Count;
				_entries.Add(new Entry { Path = path });
				_pathToId[path] = id;
			}
			return new PrefabReference(this, id);
		}

		bool IsRegistered(int id)
		{
			return id > 0 && id < _entries.Count;
		}

		/// <summary>
		/// The prefab's resource path and prefab object.
		/// </summary>
		public Tuple<string, GameObject> Get(PrefabReference prefab)
		{
			return Tuple.Create(GetPath(prefab._id), GetPrefab(prefab._id));
		}

		internal bool IsValid(int id)
		{
			return IsRegistered(id);
		}

		internal string GetPath(int id)
		{
			return IsRegistered(id) ? _entries[id].Path : null;
		}

		internal GameObject GetPrefab(int id)
		{
			if (!IsRegistered(id))
				return null;
			var entry = _entries[id];
			if (entry.Prefab == null)
				entry.Prefab = AssetManager.Instance.Load<GameObject>(entry.Path);
			return entry.Prefab;
		}

		internal GameObjectPoolInfo GetPool(int id)
		{
			if (!IsRegistered(id))
				return null;
			var entry = _entries[id];
			if (entry.Pool == null)
				entry.Pool = GameObjectPool.GetInfo(entry.Path, GetPrefab(id));
			return entry.Pool;
		}
	}
}
