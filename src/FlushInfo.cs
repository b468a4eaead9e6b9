/*
 * Collects voxel edits grouped per terrain chunk, with old and new type and volume for each voxel
 * plus chunk-local bounds, and recycles instances through a lock-guarded static pool. A caller
 * takes an instance with AllocateFlush, adds edits through AddVoxelInfo or GetChunkInfoIndex, and
 * returns it with FreeFlush. Cleared instances keep their per-chunk voxel arrays, so later uses
 * fill them without allocating again.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;

public class FlushInfo {

	/// <summary>
	/// Only the first Count entries are live; entries past Count may still hold PerVoxel arrays
	/// kept for reuse.
	/// </summary>
	public ChunkInfo[] PerChunk;
	public int Count;

	private static Stack<FlushInfo> _flushes = new Stack<FlushInfo>();

	public FlushInfo() {

		Count = 0;
		PerChunk = new ChunkInfo[8];
	}

	/// <summary>
	/// Clears before pushing so a pooled instance never carries chunks or a token into its next
	/// use. The push is under the same lock that AllocateFlush takes.
	/// </summary>
	public static void FreeFlush(FlushInfo flush) {

		flush.Clear();
		lock (_flushes) {
			_flushes.Push(flush);
		}
	}

	public static FlushInfo AllocateFlush(FlushInfoOrigin origin) {

		FlushInfo result = null;
		lock (_flushes) {
			if (_flushes.Count > 0) {
				result = _flushes.Pop();
			}
		}

		if (result == null) {
			result = new FlushInfo();
		}
		result.Origin = origin;
		return result;
	}

	public object Token {
		get;
		set;
	}

	public FlushInfoOrigin Origin {
		get;
		set;
	}

	public void Clear() {

		// Resets just the live entries and leaves their PerVoxel arrays in place for InitChunkInfo
		// to reuse.
		for (int i = 0; i < Count; ++i) {
			PerChunk[i].Chunk = default(TerrainChunk);
			PerChunk[i].Count = 0;
		}
		Count = 0;
		Token = null;
	}

	public void PartitionByBlocks() {
		// Sorts the live entries by block UID so chunks of one block sit next to each other.
		// Array.Sort is not stable, so chunk order within a block can change.
		Array.Sort(PerChunk, 0, Count, CompareByBlockId.Instance);
	}

	public int GetChunkInfoIndex(TerrainChunk chunk) {

		int index = -1;
		// A linear search means adding the same chunk again returns its existing slot rather than
		// a duplicate entry.
		for (int i = 0; i < Count; ++i) {
			if (PerChunk[i].Chunk.Equals(chunk)) {
				return i;
			}
		}

		if (PerChunk.Length == Count) {
			// Doubles the capacity, for example 8 to 16, when every slot is taken.
			PerChunk = Allocator.ReallocArray(PerChunk, PerChunk.Length * 2, true);
		}

		index = Count++;
		InitChunkInfo(ref PerChunk[index], chunk);
		return index;
	}

	public void DeleteLastChunkInfoIfEmpty() {
		if (Count > 0 && PerChunk[Count - 1].Count == 0) {
			--Count;
		}
	}

	public void AddVoxelInfo(TerrainChunk chunk, int voxelId, byte oldType, byte newType, byte oldVolume, byte newVolume, ushort userdata) {

		int chunkIndex = GetChunkInfoIndex(chunk);
		PerChunk[chunkIndex].AddVoxelInfo(voxelId, oldType, newType, oldVolume, newVolume, userdata);
	}

	private void InitChunkInfo(ref ChunkInfo info, TerrainChunk chunk) {
		info.Chunk = chunk;
		info.Count = 0;
		// Bounds start inverted, so the first UpdateBounds call sets both min and max to that
		// point.
		info.BoundsMax = new VectorI3(int.MinValue, int.MinValue, int.MinValue);
		info.BoundsMin = new VectorI3(int.MaxValue, int.MaxValue, int.MaxValue);
		if (info.PerVoxel == null) {
			info.PerVoxel = Allocator.MallocArray<VoxelInfo>(64);
		}
	}

	private class CompareByBlockId : IComparer<ChunkInfo> {

		public static readonly CompareByBlockId Instance = new CompareByBlockId();

		public int Compare(ChunkInfo a, ChunkInfo b) {
			// Reads Chunk.Block, so every live entry needs a chunk with a block.
			return a.Block.UID.CompareTo(b.Block.UID);
		}
	}

	public struct ChunkInfo {

		public TerrainChunk Chunk;
		public VoxelInfo[] PerVoxel;
		public int Count;
		public VectorI3 BoundsMin;
		public VectorI3 BoundsMax;

		public TerrainBlock Block {
			get {
				return Chunk.Block;
			}
		}

		public void AddVoxelInfo(int voxelId, byte oldType, byte newType, byte oldVolume, byte newVolume, ushort userdata) {
			if (Count == PerVoxel.Length) {
				// Doubles the array (64, 128, and so on) when it is full.
				PerVoxel = Allocator.ReallocArray(PerVoxel, PerVoxel.Length * 2, true);
			}
			PerVoxel[Count] = new VoxelInfo {
				VoxelId = (ushort)voxelId,
				NewType = newType,
				NewVolumeByte = newVolume,
				OldType = oldType,
				OldVolumeByte = oldVolume,
				UserData = userdata,
			};
			++Count;
		}

		public void UpdateBounds(VectorI3 point) {

			BoundsMin.x = (BoundsMin.x > point.x) ? point.x : BoundsMin.x;
			BoundsMin.y = (BoundsMin.y > point.y) ? point.y : BoundsMin.y;
			BoundsMin.z = (BoundsMin.z > point.z) ? point.z : BoundsMin.z;

			BoundsMax.x = (BoundsMax.x < point.x) ? point.x : BoundsMax.x;
			BoundsMax.y = (BoundsMax.y < point.y) ? point.y : BoundsMax.y;
			BoundsMax.z = (BoundsMax.z < point.z) ? point.z : BoundsMax.z;
		}
	}

	public struct VoxelInfo {

		public byte NewVolumeByte;
		public byte NewType;
		public byte OldVolumeByte;
		public byte OldType;
		public ushort VoxelId;
		public ushort UserData;

		public float OldVolume {
			get {
				// Maps the byte range 0..255 onto 0..2.0, for example 255 gives 2.0 and 127 gives
				// about 0.996.
				return (1f / 127.5f) * OldVolumeByte;
			}
		}

		public float NewVolume {
			get {
				return (1f / 127.5f) * NewVolumeByte;
			}
		}

		public float VolumeDelta {
			get {
				return (NewVolumeByte - OldVolumeByte) * (1f / 127.5f);
			}
		}

		public int VolumeDeltaInt {
			get {
				return NewVolumeByte - OldVolumeByte;
			}
		}
	}
}
