using System.Collections.Generic;
using Base.Assets;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// The sets of audio clips that sounds use, each by a small id given in order of registration (0 is no set), so
	/// that the id can stand for the set in replication. A set is every clip at its resource path, loaded when first
	/// needed.
	/// </summary>
	public class AudioClipSetRegistry
	{
		class Entry
		{
			public string Path;
			public AudioClip[] Clips;
		}

		readonly List<Entry> _entries = new List<Entry> { null };
		readonly Dictionary<string, int> _pathToId = new Dictionary<string, int>();

		/// <summary>
		/// The reference to the clip set at the resource path, registering the path when it is new.
		/// </summary>
		public AudioClipSetReference AddClipSetPath(string path, bool persist)
		{
			int id;
			if (!_pathToId.TryGetValue(path, out id))
			{
				id = _entries.Count;
				_entries.Add(new Entry { Path = path });
				_pathToId[path] = id;
			}
			return new AudioClipSetReference(this, id);
		}

		internal bool IsValid(int id)
		{
			return id > 0 && id < _entries.Count;
		}

		internal string GetPath(int id)
		{
			return IsValid(id) ? _entries[id].Path : null;
		}

		internal AudioClip[] GetClips(int id)
		{
			if (!IsValid(id))
				return null;
			var entry = _entries[id];
			if (entry.Clips == null)
				entry.Clips = AssetManager.Instance.LoadAll<AudioClip>(entry.Path);
			return entry.Clips;
		}
	}
}
