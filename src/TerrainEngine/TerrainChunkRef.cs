/*
 * Packs a block UID and a chunk id into one 32-bit value, so chunks can be stored, hashed and
 * compared without holding a TerrainBlock reference. Explicit layout overlays Packed on the two
 * ushort fields, so equality and hashing read a single int. Resolve and GetChunk turn a reference
 * back into a chunk by using BlockId as an index into a caller-supplied block array.
 * GroupByBlockUid sorts references so that those in the same block sit together.
 */
namespace TerrainEngine
{
	using System.Runtime.InteropServices;
	using Collections=System.Collections;

	[StructLayout(LayoutKind.Explicit)]
	public struct TerrainChunkRef : System.IEquatable<TerrainChunkRef>
	{
		public sealed class GroupByBlockUid : Collections.Generic.IComparer<TerrainChunkRef>
		{
			public static readonly GroupByBlockUid Instance = new GroupByBlockUid();
			public int Compare(TerrainChunkRef a,TerrainChunkRef b)
			{
				// Builds the key from BlockId in the high half and ChunkId in the low half, so
				// (1,5) gives 65541 and sorts before (2,0), which gives 131072.
				return ((uint)a.BlockId << 16 | (uint)a.ChunkId).CompareTo((uint)b.BlockId << 16 | (uint)b.ChunkId);
			}
		}

		public TerrainChunkRef(ushort blockUid,ushort chunkId) 
			: this() 
		{ 
			this.BlockId = blockUid; 
			this.ChunkId = chunkId; 
		}
		public TerrainChunkRef(int packed) 
			: this() 
		{ 
			// Sets both ids at once from the overlapping bytes.
			this.Packed  = packed; 
		}

		public TerrainChunkRef(TerrainBlock block,ushort chunkId)
			: this()
		{
			if (block!=null)
			{
				this.BlockId = block.UID;
				this.ChunkId = chunkId;
			}
			else
			{
				this.BlockId = this.ChunkId = 0;
			}
		}

		/// <summary>
		/// Reads chunk.BlockUID, which throws for a chunk with a null Block; chunk.Ref handles that
		/// case instead.
		/// </summary>
		public TerrainChunkRef(TerrainChunk chunk)
			:this(chunk.BlockUID,chunk.ChunkId)
		{
		}
		public static TerrainChunkRef Invalid 
		{ 
			get 
			{
				return new TerrainChunkRef();
			} 
		}

		public bool IsValid(TerrainBlock[] blocks)
		{
			// BlockId indexes the array directly, so the array must be longer than every UID in
			// use.
			return blocks[(int)this.BlockId] != null;
		}

		public bool Resolve(TerrainBlock[] blocks,ref TerrainBlock block)
		{
			block = blocks[(int)this.BlockId];
			return block != null;
		}

		public bool Resolve(TerrainBlock[] blocks,ref TerrainChunk chunk)
		{
			TerrainBlock block = blocks[(int)this.BlockId];
			if (block == null)
				return false;
			chunk = new TerrainChunk(block,this.ChunkId);
			return true;
		}

		public TerrainChunk GetChunk(TerrainBlock[] blocks)
		{
			// If the slot is empty, the default chunk is returned with IsValid false.
			var result = new TerrainChunk();
			this.Resolve(blocks,ref result);
			return result;
		}

		public override int GetHashCode()
		{
			// Packed holds both ids, so equal references always hash the same.
			return this.Packed;
		}

		public bool Equals(TerrainChunkRef other)
		{
			return this.Packed==other.Packed;
		}

		public override bool Equals(object obj)
		{
			return obj is TerrainChunkRef && Equals((TerrainChunkRef)obj);
		}

		[FieldOffset(0)]
		public readonly int Packed;				// 4 bytes

		[FieldOffset(0)]
		public readonly ushort  BlockId;		// 2 bytes
		[FieldOffset(2)]
		public readonly ushort	ChunkId;		// 2 bytes
	}
}
