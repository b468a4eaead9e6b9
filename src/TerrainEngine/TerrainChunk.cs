/*
 * Identifies one chunk inside a TerrainBlock by pairing the block with a packed 9-bit chunk id
 * that holds x, y and z cells of 0 to 7. Local unpacks the id, and Start and WorldPosition scale
 * that cell into block and world coordinates. Neighbour lookups are left to the owning block. A
 * default instance has a null Block, so IsValid is false and Ref maps it to block id 0.
 */
namespace TerrainEngine
{
	public struct TerrainChunk : System.IEquatable<TerrainChunk>
	{
		public TerrainChunk(TerrainBlock block,int chunkId)
		{
			this.Block = block;
			// The int is truncated to ushort, and Local only reads the low 9 bits.
			this.ChunkId = (ushort)chunkId;
		}
		public bool IsValid 
		{ 
			get 
			{ 
				return (this.Block != null); 
			} 
		}
		/// <summary>
		/// Throws NullReferenceException when Block is null, so check IsValid first.
		/// </summary>
		public ushort BlockUID
		{
			get
			{
				return this.Block.UID;
			}
		}
		public VectorI3 Local 
		{
			get 
			{
				// For example, ChunkId 83 (binary 001 010 011) gives z=3, y=2 and x=1.
				int z=  (int)ChunkId       & 0x7;
				int y= ((int)ChunkId >> 3) & 0x7;
				int x= ((int)ChunkId >> 6) & 0x7;
				return new VectorI3(x,y,z);
			}
		}
		public VectorI3 Start
		{
			get
			{
				// Each cell spans 16 units here, so Local (1,2,3) gives (16,32,48).
				return 16 * Local;
			}
		}
		public UnityEngine.Vector3 WorldPosition
		{
			get
			{
				// Offsets the block's world position by 12 world units per cell step on each axis.
				return this.Block.WorldPosition + this.Local*new UnityEngine.Vector3(12f,12f,12f);
			}
		}
		public TerrainChunk this[int x,int y,int z]
		{
			get
			{
				return this.Block.GetAdjacentChunk(this.ChunkId,x,y,z);
			}
		}
		public bool GetAdjacentChunkRef(int x,int y,int z,ref TerrainChunkRef chunkRef)
		{
			return this.Block.GetAdjacentChunkRef(this.ChunkId,x,y,z,ref chunkRef);
		}
		public TerrainChunkRef Ref
		{
			get
			{
				return new TerrainChunkRef(this.Block == null ? (ushort)0 : this.BlockUID, ChunkId);
			}
		}
		public override string ToString()
		{
			return this.Block == null ? "N/A" : string.Concat("TerrainChunk : ",this.WorldPosition.ToString());
		}
		public bool Equals(TerrainChunk chunk)
		{
			return chunk.Block == this.Block && chunk.ChunkId == this.ChunkId;
		}
		public override int GetHashCode()
		{
			// A null Block hashes to 0 whatever the id, which agrees with Equals because those
			// chunks are compared by id too.
			return this.Block == null ? 0 : this.Block.GetHashCode() ^ this.ChunkId.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			return obj is TerrainChunk && this.Equals((TerrainChunk)obj);
		}
		public readonly TerrainBlock	Block;
		public readonly ushort 			ChunkId;
	}
}
