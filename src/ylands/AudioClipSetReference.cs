/*
 * Pairs a registry with an id and forwards validity, path and clip lookups to that registry,
 * answering false or null when no registry is held.
 */
using System;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// A clip set registered in an AudioClipSetRegistry, by its id there. The default value is no set.
	/// </summary>
	public struct AudioClipSetReference : IEquatable<AudioClipSetReference>
	{
		readonly AudioClipSetRegistry _registry;
		public readonly int _id;

		public AudioClipSetReference(AudioClipSetRegistry registry, int id)
		{
			_registry = registry;
			_id = id;
		}

		public bool IsValid
		{
			// The default value has no registry, so it is invalid; the registry also rejects id 0.
			get { return _registry != null && _registry.IsValid(_id); }
		}

		public string Path
		{
			get { return _registry != null ? _registry.GetPath(_id) : null; }
		}

		public AudioClip[] Clips
		{
			get { return _registry != null ? _registry.GetClips(_id) : null; }
		}

		public bool Equals(AudioClipSetReference other)
		{
			// The registries are compared by reference.
			return _id == other._id && _registry == other._registry;
		}

		public override bool Equals(object obj)
		{
			return obj is AudioClipSetReference && Equals((AudioClipSetReference)obj);
		}

		public override int GetHashCode()
		{
			// Only the id is hashed, so equal references always share a hash.
			return _id;
		}
	}
}
