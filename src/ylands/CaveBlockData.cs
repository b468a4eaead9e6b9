/*
 * Records, for one block, which cave shapes reach each of its chunks, and writes or reads that
 * record. AddShape takes the chunks a shape's bounds cover, keeps those inside this block's 8×8×8
 * range, and drops any whose faces the shape never reaches before adding the shape to that chunk's
 * CaveChunkData. Serialize writes a count, then each key and its chunk. Deserialize reads the same
 * layout and resolves shape ids through the CaveData it is given, so that CaveData must already
 * hold every shape.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;
namespace ylands
{
	public sealed class CaveBlockData
	{
		/// <summary>
		/// Only chunks that received at least one shape get an entry, and keys are in-block offsets
		/// of 0 to 7 on each axis rather than global chunk coordinates.
		/// </summary>
		private Dictionary<VectorI3, CaveChunkData> _chunkBlockData;

		public CaveBlockData()
		{
			_chunkBlockData = new Dictionary<VectorI3, CaveChunkData>();
		}

		//----------------------------------------------------------------------------------------------------
		// SERIALIZATION
		//----------------------------------------------------------------------------------------------------
		public void Serialize(BinarySerializer bs)
		{
			bs.Write(_chunkBlockData.Count);
			foreach (var cci in _chunkBlockData)
			{
				bs.Write(cci.Key);
				cci.Value.Serialize(bs);
			}
		}

		//----------------------------------------------------------------------------------------------------

		/// <summary>
		/// You should call it after the CaveData is complete and CaveShapes were reinited with deserialized CaveData
		/// otherwise It will have no effect
		/// </summary>
		public static CaveBlockData Deserialize(BinaryDeserializer bd, int ylandSettingsVersion, CaveData caves)
		{
			var caveBlockData = new CaveBlockData();

			int count = bd.ReadInt();
			for (int i = 0; i < count; i++)
			{
				VectorI3 globalChunkCoordinates = bd.ReadVectorI3();
				// Shape ids are resolved through caves here, which is why CaveData.FromBytes reads
				// all shapes before any block data.
				CaveChunkData caveChunkData = CaveChunkData.Deserialize(bd, ylandSettingsVersion, caves);
				caveBlockData._chunkBlockData[globalChunkCoordinates] = caveChunkData;
			}

			return caveBlockData;
		}

		//----------------------------------------------------------------------------------------------------
		// ~SERIALIZATION
		//----------------------------------------------------------------------------------------------------

		internal CaveChunkData GetCaveData(VectorI3 chunkCoordinates)
		{
			CaveChunkData chunkData = null;
			if (!_chunkBlockData.TryGetValue(chunkCoordinates, out chunkData))
			{
				// A chunk with no cave shapes gives null, not an empty CaveChunkData.
				return null;
			}
			return chunkData;
		}

		public bool AnyCavesInsideBlock
		{
			get
			{
				return _chunkBlockData.Count > 0;
			}
		}

		internal int AddShape(ICaveShape caveShape, Vector3 chunkSizes, VectorI3 blockCoordinates)
		{
			int chunkCountInThisBlock = 0;

			var containingChunks = new HashSet<VectorI3>();
			caveShape.GetContainingBlocks(chunkSizes, containingChunks);

			// A block spans 8 chunks per axis, so block (1,0,0) starts at global chunk (8,0,0),
			// and global chunk (10,3,0) maps to in-block (2,3,0).
			VectorI3 globalBlockLowerId = 8 * blockCoordinates;

			foreach (var chunkCoordinates in containingChunks)
			{
				VectorI3 chunkCoordinatesInBlock = chunkCoordinates - globalBlockLowerId;
				if (chunkCoordinatesInBlock.x >= 0 && chunkCoordinatesInBlock.y >= 0 && chunkCoordinatesInBlock.z >= 0 &&
					chunkCoordinatesInBlock.x < 8 && chunkCoordinatesInBlock.y < 8 && chunkCoordinatesInBlock.z < 8)
				{
					// The face test takes global chunk coordinates, while storage below uses the
					// in-block ones.
					if (!CollidesWithChunk(caveShape, chunkCoordinates))
					{
						// This is very important, because we actually want to compute some extremely large shapes partly.. When they don't actually affect the chunk, we are gonna dismiss them
						continue;
					}
					CaveChunkData chunkData = null;
					if (!_chunkBlockData.TryGetValue(chunkCoordinatesInBlock, out chunkData))
					{
						chunkData = new CaveChunkData();
						_chunkBlockData[chunkCoordinatesInBlock] = chunkData;
					}
					chunkData.AddShape(caveShape);
					// Counts only chunks that passed both the range test and the face test, so a
					// shape that touches none of them returns 0.
					chunkCountInThisBlock++;
				}
			}

			return chunkCountInThisBlock;
		}

		/// <summary>
		/// Samples the six faces of a chunk at 16×16 points spaced 0.75 apart (0 to 11.25 along a
		/// 12-unit edge). It returns true as soon as one face has a point that the shape reports
		/// inside or within its outer wall; interior points are never sampled.
		/// </summary>
		public static bool CollidesWithChunk(ICaveShape caveShape, VectorI3 globalChunkCoordinates)
		{
			var worldPositions = Allocator.MallocArray<Vector3>(16 * 16);
			var distances = Allocator.MallocArray<float>(16 * 16);
			var chunkOffset = (Vector3)globalChunkCoordinates * 12f;
			var offset = new Vector3(0f, 0f, 0f);

			// Top side
			offset.z = 0f; // this is important to zero it, because it is relative to chunkOffset
			int chunkX = 0; int chunkY = 0;
			for (int x = 0; x < 16; x++)
			{
				offset.x = x * 0.75f;
				for (int y = 0; y < 16; y++)
				{
					offset.y = y * 0.75f;
					// chunkX stays 0, so the index is just the running count chunkY, which fills
					// slots 0 to 255 in order.
					worldPositions[chunkX * 16 + chunkY] = chunkOffset + offset;
					chunkY++;
				}
			}

			caveShape.DistanceToSurface(worldPositions, distances, 0);
			if (CollidesWithChunk(distances))
			{
				return true;
			}

			// Bottom side
			var zoffset = chunkOffset.z + 11.25f;// 12 * 0.9375 (mirror, that's almost 12) 
			// Reuses the top face's grid and only moves every point to the opposite face at z +
			// 11.25.
			for (int i = 0; i < worldPositions.Length; i++)
			{
				worldPositions[i].z = zoffset;
			}
			caveShape.DistanceToSurface(worldPositions, distances, 0);
			if (CollidesWithChunk(distances))
			{
				return true;
			}

			// Front Side

			offset.y = 0f; // this is important to zero it, because it is relative to chunkOffset
			// The counters must restart at 0, or chunkY would continue from 256 and write past the
			// 256-slot buffer.
			chunkX = 0; chunkY = 0;
			for (int x = 0; x < 16; x++)
			{
				offset.x = x * 0.75f;
				for (int z = 0; z < 16; z++)
				{
					offset.z = z * 0.75f;
					worldPositions[chunkX * 16 + chunkY] = chunkOffset + offset;
					chunkY++;
				}
			}

			caveShape.DistanceToSurface(worldPositions, distances, 0);
			if (CollidesWithChunk(distances))
			{
				return true;
			}

			// Back Side
			zoffset = chunkOffset.y + 11.25f;// 12 * 0.9375 (mirror, that's almost 12) 
			for (int i = 0; i < worldPositions.Length; i++)
			{
				worldPositions[i].y = zoffset;
			}
			caveShape.DistanceToSurface(worldPositions, distances, 0);
			if (CollidesWithChunk(distances))
			{
				return true;
			}


			// Left Side

			offset.x = 0f; // this is important to zero it, because it is relative to chunkOffset
			chunkX = 0; chunkY = 0;
			for (int y = 0; y < 16; y++)
			{
				offset.y = y * 0.75f;
				for (int z = 0; z < 16; z++)
				{
					offset.z = z * 0.75f;
					worldPositions[chunkX * 16 + chunkY] = chunkOffset + offset;
					chunkY++;
				}
			}

			caveShape.DistanceToSurface(worldPositions, distances, 0);
			if (CollidesWithChunk(distances))
			{
				return true;
			}

			// Right Side
			zoffset = chunkOffset.x + 11.25f;// 12 * 0.9375 (mirror, that's almost 12) 
			for (int i = 0; i < worldPositions.Length; i++)
			{
				worldPositions[i].x = zoffset;
			}
			caveShape.DistanceToSurface(worldPositions, distances, 0);
			if (CollidesWithChunk(distances))
			{
				return true;
			}

			return false;
		}

		static bool CollidesWithChunk(float[] distances)
		{
			for (int i = 0; i < distances.Length; i++)
			{
				// Shapes write -2 for points behind their outer wall, so any value above -2 lies
				// inside the shape or within its 2-unit wall band.
				if (distances[i] > -2f)
				{
					return true;
				}
			}

			return false;
		}
	}
}
