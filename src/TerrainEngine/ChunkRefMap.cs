/*
 * Lets a TerrainChunkRef be used directly as a key in IntMap<T>. Each method passes the ref's
 * Packed value to the IntMap method of the same name, so refs with equal Packed values reach the
 * same entry.
 */
using System.Collections.Generic;

namespace TerrainEngine
{
	public class ChunkRefMap<T> : IntMap<T>
	{
		public ChunkRefMap()
		{
		}
		
		public int Find(TerrainChunkRef chunkRef)
		{
			return base.Find(chunkRef.Packed);
		}

		public int FindOrCreateDefault(TerrainChunkRef key)
		{
			return base.FindOrCreateDefault(key.Packed);
		}

		public int FindOrCreateDefaultBitFlipNew(TerrainChunkRef key)
		{
			return base.FindOrCreateDefaultBitFlipNew(key.Packed);
		}

		public bool ContainsKey(TerrainChunkRef key)
		{
			return base.ContainsKey(key.Packed);
		}

		public bool TryGetValue(TerrainChunkRef key, out T value)
		{
			return base.TryGetValue(key.Packed, out value);
		}
		
		public T this [TerrainChunkRef key]
		{
			get => base[key.Packed];
			set => base[key.Packed] = value;
		}
	};
}
