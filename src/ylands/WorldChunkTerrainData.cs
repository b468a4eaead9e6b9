using System.Collections.Generic;
using System;
using ylands.persistence;
using TerrainEngine;
using System.Diagnostics;

namespace ylands {
[DebuggerDisplay("HasDelta={HasDelta} HasData={HasCompressedData}")]
public struct WorldChunkTerrainData
{
	public ChunkCompressionAlgorithm		CompressionAlgorithm;
	public ArraySegment<byte>				CompressedChunk;

	public IntMap<ByteData>					Delta;
	
	/// <summary>
	/// Writes each delta voxel over the decompressed chunk, so this must run after decompression;
	/// Delta must be non-null.
	/// </summary>
	public void ApplyDelta(ByteData[] chunkArray)
	{
		// -------------------------------------------------
		// Apply the changes from the delta and put things
		// back on the chunk world array.
		// -------------------------------------------------
		
		// Commit the changes to the chunk off of the deltas.  We
		// go to the new positions first.
		IntMap<ByteData>.Entry[] entries = Delta.Entries;
		int i = Delta.First();
	
		while(i != 0) {
			chunkArray[entries[i].Key] = entries[i].Value;
			i = Delta.Next(i);
		}
	}

	/// <summary>
	/// Compressed data covers every voxel, so its presence alone means the voxel is defined.
	/// </summary>
	public bool DefinesVoxel(int voxelId)
	{
		return HasCompressedData || (Delta != null && Delta.ContainsKey(voxelId));
	}
	
	public void ApplyCompressedData(BinaryDeserializer ds, ByteData[] chunkArray, int chunkSizeX, int chunkSizeY, int chunkSizeZ)
	{
		ds.Reset(CompressedChunk);
		ChunkCompressor.Decompress(CompressionAlgorithm, ds, chunkArray, chunkSizeX, chunkSizeY, chunkSizeZ);
	}

	public IntMap<ByteData> GetOrAllocateDelta(int initialCapacityIfNull)
	{
		if (Delta == null)
		{
			Delta = new IntMap<ByteData>(initialCapacityIfNull);
		}
		
		return Delta;
	}
	
	public bool HasDelta 
	{
		get { return Delta != null && Delta.Count > 0; }
	}

	public bool HasCompressedData 
	{ 
		// An ArraySegment with a null array means no compressed data was ever assigned.
		get { return CompressedChunk.Array != null; }
	}
}
}
