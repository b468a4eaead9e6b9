using System;
using System.Collections.Generic;
using System.Diagnostics;
using TerrainEngine;
using UnityEngine;
using ylands.persistence;
using Debug = UnityEngine.Debug;

namespace ylands {
/// <summary>
/// One world block's persisted state: per-chunk terrain changes keyed by chunk id, and the entities
/// placed in the block keyed by Uid.
/// </summary>
public class WorldBlockData {
	public readonly VectorI3 Position;
	public readonly WorldData World;

	public Dictionary<Yuid, Entity> _entities;
	public TerrainBlock TerrainBlock;
	WorldBlockSaveStats _saveStats;
	public IntMap<WorldChunkTerrainData> _voxelData;
	
	public bool bGeneratedSpawnsProcessed;

	public WorldBlockData(WorldData parent, VectorI3 blockPosition) {
		World = parent;
		Position = blockPosition;
		bGeneratedSpawnsProcessed = false;
		_entities = new Dictionary<Yuid, Entity>();
		_voxelData = new IntMap<WorldChunkTerrainData>();
	}

	public WorldBlockSaveStats SaveStats{
		get{
			return _saveStats;
		}
	}
	public string GetStatString()
	{
		return string.Format(
			"{0} entities={1}, g={2}, eBytes={3}, tBytes={4}",
			Position,
			_entities.Count,
			bGeneratedSpawnsProcessed,
			SaveStats.EntityBytes,
			SaveStats.TerrainBytes);
	}

	/// <summary>
	/// A duplicate Uid is logged and the first entity is kept.
	/// </summary>
	public void AddEntity(Entity entity) {
		try {
			_entities.Add(entity.Uid, entity);
		} catch(Exception) {
			UnityEngine.Debug.LogError("double add entitiy " + entity);
		}
	}


	/// <summary>
	/// Removing an entity that is not present only logs an error.
	/// </summary>
	public void RemoveEntity(Entity entity) {
		bool status = false;

		status = _entities.Remove(entity.Uid);
		
		if(status == false) {
			UnityEngine.Debug.LogError("invalid remove " + entity);
		}
	}

	public void Serialize(BinarySerializer bs, ObjectWriteContext context)
	{
		Serialization.Serialize(this, bs, context);
	}

	public void Deserialize(BinaryDeserializer bs, int saveVersion, ObjectReadContext context)
	{
		Serialization.Deserialize(this, bs, saveVersion, context);
	}

	class Serialization
	{
		/// <summary>
		/// The chunk id is written as a ushort whose top two bits are flags, leaving 14 bits
		/// (0..16383) for the id.
		/// </summary>
		enum ChunkIdBits : ushort
		{
			HasCompressedData = 0x8000,
			HasDelta = 0x4000,
			IdBits_Mask = 0x3fff
		}

		/// <summary>
		/// Replaces a chunk's delta with a fully recompressed chunk when that is smaller. Skips
		/// chunks with fewer than 20 changed voxels, and chunks with no live voxel data unless
		/// optimizing for size with compressed data present.
		/// </summary>
		private static void TryCompressChunkWithDelta(WorldBlockData self, ObjectWriteContext context, TerrainDatas data, 
			ref IntMap<WorldChunkTerrainData>.Entry chunkDataEntry, 
			ref ByteData[] tempChunkArray, 
			ref TerrainDatas.Allocator allocator)
		{
			IntMap<ByteData> delta = chunkDataEntry.Value.Delta;
		
			// Heuristic heuristica: we don't try to compress if there are too few voxels changed.
			if (delta.Count < 20)
			{
				// We just basically check a magic number (20) until the 
				// cost of compressing is not savings (I don't yet know the numbers in practice)
				return;
			}

			// Make sure we can do a comparison with the current chunk in data and
			// compress.
			ByteData[] chunkData = (data != null) ? data.GetChunkData(chunkDataEntry.Key) : null;
		
			// If there is no current chunkData, then we need to either be optimizing to size
			// and be in a situation where we've transitioned from this block being in memory.
			// This occurs when we've been asked to compress a fresh world block that hasn't
			// ever been loaded -- it's basically a separate "block" of data.
			bool canDoStuff = chunkData != null || 
			                  ( 
			                  	context.OptimizeForSize == true && 
			                  	chunkDataEntry.Value.HasCompressedData == true
			                  );

			// Without live voxels or compressed data there is nothing to rebuild the full chunk
			// from.
			if (!canDoStuff)
			{
				return;
			}
		
			// Calculate the uncompressed size of the delta.
			int deltaSize = 
				2 + delta.Count * 4;
 
			VectorI3 chunkSize = self.World.Settings.mVoxelsInChunk;

			// Get the chunk data in decompressed form.  There may already be chunk
			// data in memory that we can reuse if it's less than 7 or so chunks.
			// Otherwise, we need to get the array from memory.
			if (chunkData == null)
			{
				// It's generated the very first time.  After that it's just left allocated because
				// our memory usage doesn't currently change much.  In the future, we may want
				// to try for a "shared buffer" scheme so we don't have
				// yeah a whole bunch of left over buffers in memory.
				if (tempChunkArray == null)
				{
					// The scratch buffer is allocated once per save call and reused across chunks;
					// the caller frees it.
					allocator = TerrainDatas.Allocator.GetShared(chunkSize.size);
					tempChunkArray = allocator.Allocate();
				}
					
				// Rebuilds the current chunk state: stored compressed data first, then the delta
				// over it.
				BinaryDeserializer ds = new BinaryDeserializer(chunkDataEntry.Value.CompressedChunk);
				ChunkCompressor.Decompress(chunkDataEntry.Value.CompressionAlgorithm, ds, tempChunkArray, chunkSize.x, chunkSize.y, chunkSize.z);
				chunkDataEntry.Value.ApplyDelta(tempChunkArray);
				chunkData = tempChunkArray;
			}
			else
			{
				// Add in the size of the compressed data for our raw deltra-size heuristic.
				deltaSize += chunkDataEntry.Value.CompressedChunk.Count;
			}

			// Pull compress it and see what the size is.  We assume this call 
			// is very fast unless we need to touch disk to read the compressed
			// (not-yet-loaded) chunk data.
			BinarySerializer temp = new BinarySerializer();
			// Full-chunk cost estimate: a delta of 30 entries costs 2 + 30*4 = 122 bytes, so
			// recompression wins if the result is under 122 bytes.
			ChunkCompressor.Compress(
				ChunkCompressionAlgorithm.TypeIn7BitsRle,
				temp,
				chunkData,
				chunkSize.x, chunkSize.y, chunkSize.z);
            
			// If the deltaSize plus this boolean and short for voxel Id
			// are less than the version after we compress this chunk off and
			// add in the delta, then we've saved enough to warrant this being
			// and old chunk we don't want to save anymore.
			if (deltaSize > temp.Position)
			{
				// Write through the ref entry so the map slot itself changes, not a copy of the
				// struct.
				chunkDataEntry.Value.CompressionAlgorithm = ChunkCompressionAlgorithm.TypeIn7BitsRle;
				chunkDataEntry.Value.CompressedChunk = temp.GetInternalByteArray();
					
				// Make sure the one we gave to the chunk isn't referenced now by us.
				ListUtility.SetData(temp._bytes, EmptyArray<byte>.Instance, 0);

				// Clear the delta.
				delta.Clear();
			}
		}

		/// <summary>
		/// Layout: ushort count, then per voxel a ushort voxel id, type byte and volume byte (4
		/// bytes each). Voxel ids above 65535 would be truncated.
		/// </summary>
		static void WriteChunkDelta(BinarySerializer bs, IntMap<ByteData> delta)
		{
			// Any changed voxels are operating in this chunk go here.
			IntMap<ByteData>.Entry[] entries = delta.Entries;

			bs.Write((ushort)delta.Count);
		
			for (int i = delta.First(); i != 0; i = delta.Next(i))
			{
				bs.Write((ushort)entries[i].Key);
				bs.Write(entries[i].Value.Type);
				bs.Write(entries[i].Value.Volume);
			}
		}

		/// <summary>
		/// Reads the layout written by WriteChunkDelta; a count of zero yields an empty map.
		/// </summary>
		static void ReadChunkDelta(BinaryDeserializer bs, out IntMap<ByteData> outDelta)
		{
			int count = bs.ReadUShort();
			
			IntMap<ByteData> delta = outDelta = new IntMap<ByteData>(count);
			// ByteData is reused across iterations, so Set must take a value copy.
			ByteData byteData = new ByteData();
			for(; count > 0; count--)
			{
				ushort voxelId = bs.ReadUShort();
				byteData.Type = bs.ReadByte();
				byteData.Volume = bs.ReadByte();
				delta.Set(voxelId, byteData);
			}
		}

		/// <summary>
		/// Writes a ushort chunk count, then per chunk a flagged ushort id followed by optional
		/// compressed data and optional delta.
		/// </summary>
		private static void SerializeTerrainData(WorldBlockData self, BinarySerializer bs, ObjectWriteContext context)
		{
			ByteData[]								tempChunkArray = null;
			TerrainDatas.Allocator					allocator = null;
			TerrainDatas							data = null;
			if (self.TerrainBlock != null) data = self.TerrainBlock.Voxels;
		
			// Locked because delta compression may rewrite chunk entries while others access this
			// map.
			lock (self._voxelData)
			{
				bs.Write((ushort)self._voxelData.Count);

				// Map of chunk id to  chunk data.
				int voxelCount, sizePosition;
				bool hasDelta, hasData;

				var entries = self._voxelData.Entries;
				for (int i = self._voxelData.First(); i != 0; i = self._voxelData.Next(i))
				{
					// Compress the data if we can.  We need to pass a modifiable reference to
					// the WorldChunkTerrainData.
					sizePosition = bs.Position;
					// The id cannot be written yet since its flag bits depend on whether
					// compression runs; it is patched in later by WriteAt.
					bs.Reserve(2); // For shorts_t chunkid and bools look we write out.
					hasDelta = entries[i].Value.HasDelta;
					hasData = entries[i].Value.HasCompressedData;
					if (hasDelta)
					{
						// Compression may drop the delta and add compressed data, so both flags
						// are re-read afterwards.
						TryCompressChunkWithDelta(self, context, data, ref entries[i], ref tempChunkArray, ref allocator);
						hasDelta = entries[i].Value.HasDelta;
						hasData = entries[i].Value.HasCompressedData;
					}

					voxelCount = (ushort)entries[i].Key;
					if (hasData)
					{
						bs.Write((byte)entries[i].Value.CompressionAlgorithm);
						bs.Write(entries[i].Value.CompressedChunk);
						voxelCount |= (ushort)ChunkIdBits.HasCompressedData;
					}

					if (hasDelta)
					{
						// Any changed voxels are operating in this chunk go here.
						WriteChunkDelta(bs,entries[i].Value.Delta);
						voxelCount |= (ushort)ChunkIdBits.HasDelta;
					}

					bs.WriteAt(sizePosition, (ushort)voxelCount);
				}
			}
			
			// The shared scratch buffer is only allocated when some chunk needed decompression.
			if (allocator != null) allocator.ClearAndFree(tempChunkArray);
		}
		
		/// <summary>
		/// Loads terrain either from the legacy flat voxel list (format below 20) or from the
		/// per-chunk flagged format.
		/// </summary>
		private static void DeserializeTerrainData(WorldBlockData self, BinaryDeserializer bs, ObjectReadContext context)
		{
			// Legacy load.
			if (context.WorldDataFormatVersion < 20)
			{
				VectorI3 chunkSize = self.World.Settings.mVoxelsInChunk;
				VectorI3 blockStride = self.World.Settings.mChunksInBlock;

				VectorI3 voxel;
				VectorI3 chunk;
				ByteData bd = new ByteData();
				
				int count = bs.ReadInt();
				
				// We assume all these will be kind of dense new in the world.
				IntMap<WorldChunkTerrainData> map = self._voxelData = 
					new IntMap<WorldChunkTerrainData>(Mathf.Max(count/4, 16)); // We make the assumption that we're pretty full.					
				for(; count > 0; count--) {
					// Legacy entries are block-local voxel coordinates packed into one int,
					// regrouped here into per-chunk deltas.
					voxel = new LocalVoxelCoords(bs.ReadInt());
					bd.Type = bs.ReadByte();
					bd.Volume = bs.ReadByte();
					
					// Grab this guy out.
					int chunkId = TerrainInformation.ChunkIdFromBlockLocalVoxel(voxel.x, voxel.y, voxel.z);
					
					// Compiler bug.  Workaround
					int offset = map.FindOrCreateDefault(chunkId);
					IntMap<ByteData> delta = map.Entries[offset].Value.GetOrAllocateDelta(512);
					
					chunk = TerrainInformation.ChunkLocalFromBlockLocalVoxel(voxel.x, voxel.y, voxel.z);
					int voxelId = TerrainInformation.VoxelIdFromChunkLocalCoord(chunk.x, chunk.y, chunk.z);
					delta[voxelId] = bd;
				}
			}
			else
			{
				// Must mirror SerializeTerrainData: flags taken from the top bits, then the 14-bit
				// id.
				ushort chunkCount = bs.ReadUShort();
				
				// Map of chunk id to  chunk data.
				IntMap<WorldChunkTerrainData> chunkToDataMap = 
					self._voxelData = new IntMap<WorldChunkTerrainData>(chunkCount);
				
				while(chunkCount > 0) {
					int chunkId = bs.ReadUShort();
					
					bool hasData, hasDelta;
					hasData = (chunkId & (ushort)ChunkIdBits.HasCompressedData) != 0;
					hasDelta = (chunkId & (ushort)ChunkIdBits.HasDelta) != 0;
					chunkId &= (ushort)ChunkIdBits.IdBits_Mask;
					
					// Compiler bug.  Workaround
					int foundIndex = chunkToDataMap.FindOrCreateDefault(chunkId);
					// Compressed data stays compressed and is decoded only when a chunk is
					// actually used.
					if (hasData)
					{
						// We don't do the decompression here so that we don't have to allocate the memory
						// for it and consume all the processing time to load it and then just
						// not touch it after we've exported things.
						chunkToDataMap.Entries[foundIndex].Value.CompressionAlgorithm = (ChunkCompressionAlgorithm)bs.ReadByte();
						chunkToDataMap.Entries[foundIndex].Value.CompressedChunk = new ArraySegment<byte>(bs.ReadByteArray());
					}
					
					if (hasDelta)
					{
						ReadChunkDelta(bs, out chunkToDataMap.Entries[foundIndex].Value.Delta);
					}

					chunkCount--;
				}
			}
		}
		
		
		/// <summary>
		/// Terrain first, then the inverted spawns flag, then the entities; Deserialize relies on
		/// this exact order.
		/// </summary>
		public static void Serialize(WorldBlockData self, BinarySerializer bs, ObjectWriteContext context)
		{
			int position = bs.Position;
			SerializeTerrainData(self, bs, context);
			self._saveStats.TerrainBytes = bs.Position - position;

			position = bs.Position;
			// Generated spawns processed is a case where we had an error in the original design
			// and as such don't want it to break backwards compatibility.  I've marked it as "bad"
			// so that we can spot these easier in the code.  Next time we modify the format, we should
			// switch it around.
			bs.Write(!self.bGeneratedSpawnsProcessed);
			
			// Entities
			bs.Write(self._entities.Count);
			foreach (var e in self._entities)
			{
				e.Value.SerializeToBinary(bs, context);
			}
			
			self._saveStats.EntityBytes = bs.Position - position;

		}

		public static void Deserialize(WorldBlockData self, BinaryDeserializer bs, int saveVersion, ObjectReadContext context)
		{
			int position = bs.Position;
			DeserializeTerrainData(self, bs, context);

			// Fixup.
			if (saveVersion >= 8 && saveVersion < 21)
			{
				bs.ReadInt(); // version.
			}
			self._saveStats.TerrainBytes = bs.Position - position;


			position = bs.Position;
			bool parsingError = false;
			self.bGeneratedSpawnsProcessed = !bs.ReadBool();

			int entities_count = bs.ReadInt();

			// Entity formats below 26 use the legacy reader. A failing entity is logged and
			// skipped, though its bytes may leave the stream misaligned.
			if(context.FormatVersion < 26) {
				for(int i = 0; i < entities_count; ++i) {
					Entity e = null;
					try {
						e = Entity.DeserializeLegacy(bs, context);
						if(e != null) {
							e.AddToWorld(self.World, null);
						}
					}
					catch(Exception x) {
						if(e != null) {
							context.LogError("Error while deserializing entity " + e.ToString(), x);
						}
						else {
							context.LogError("Error while deserializing entity", x);
						}
					}
				}
			} else {
				for(int i = 0; i < entities_count; ++i) {
					Entity e = null;
					try {
						e = Entity.Deserialize(bs, context);
						if(e != null) {
							e.AddToWorld(self.World, null);
						}
					}
					catch(Exception x) {
						if(e != null) {
							context.LogError("Error while deserializing entity " + e.ToString(), x);
						}
						else {
							context.LogError("Error while deserializing entity", x);
						}
					}
				}
			}

			// Handle world formats from version 20 and earlier.
			if (!self.bGeneratedSpawnsProcessed && saveVersion <= 20 && !parsingError)
			{
				// Hidden voxels.
				int hiddenCount = bs.ReadInt();
				for (int i = 0; i < hiddenCount; ++i)
				{
					bs.ReadUShort();
				}

				// Changed voxels
				bs.ReadInt();

				// Spawn data generated.
				int generatedSpawnCount = bs.ReadInt();
				for( int i = 0; i < generatedSpawnCount; ++i )
				{
					bs.ReadInt();
					GeneratedEntitySpawnData.Read(bs);
				}
			}
			self._saveStats.EntityBytes = bs.Position - position;
		}
	}
}
}
