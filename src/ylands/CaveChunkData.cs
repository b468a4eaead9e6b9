using System.Collections.Generic;
using LibNoise;
using TerrainEngine;
using UnityEngine;
using ylands.persistence;
namespace ylands
{
	/// <summary>
	/// Cave shapes that touch one chunk, and the code that carves and veins that chunk's 16x16x16
	/// voxels.
	/// </summary>
	public class CaveChunkData
	{
		/// <summary>
		/// Matches the -2 threshold used for "inside or in the outer wall".
		/// </summary>
		public const float CaveOuterWallWidth = 2f;

		private List<ICaveShape> _caveShapes;

		private Dictionary<AssetID, IModule> _noises;
		private YlandNoiseBuildContext _noiseBuilder;

		public CaveChunkData()
		{
			_caveShapes = new List<ICaveShape>();
		}

		public List<ICaveShape> CaveShapes
		{
			get
			{
				return _caveShapes;
			}
		}

		//----------------------------------------------------------------------------------------------------
		// SERIALIZATION
		//----------------------------------------------------------------------------------------------------
		internal void AddShape(ICaveShape caveShape)
		{
			_caveShapes.Add(caveShape);
		}

		public bool AnyCavesInsideBlock
		{
			get
			{
				return _caveShapes.Count > 0;
			}
		}

		/// <summary>Use it when the whole CaveData is deserialized.</summary>
		public void GenerateCaveChunk(Vector3 chunkPosition, VectorI3 chunkCoordinates, ByteData[] chunkData, PersistentCaveBiomeData biomeData, Dictionary<AssetID, LibNoise.IModule> noises, YlandNoiseBuildContext noiseBuilder)
		{
			// Noise cache and builder are kept only for the duration of this call and cleared at
			// the end.
			_noises = noises;
			_noiseBuilder = noiseBuilder;

			Vector3 offset;
			IModule wallNoise;

			byte rockVoxelId = (byte)Voxel.RockId.m_Id;
			AssetID lastBiotopeId = AssetID.INVALID;
			Biotope biotope = null;
			byte floorLayerId = rockVoxelId;
			byte wallLayerId = rockVoxelId;
			bool doNotChangeWallVoxelType = true;
			ICaveShape caveShape;

			var worldPositions = Allocator.MallocArray<Vector3>(16 * 16 * 16);
			var distances = Allocator.MallocArray<float>(16 * 16 * 16);
			var representativeCaveShapes = Allocator.MallocArray<ICaveShape>(16 * 16 * 16);

			// Swapping these two for loops would change the result. (At this moment) 
			// This has to be exactly the same as in SuperChunkMeshProducer.Produce(int chunkIndex)
			int i = 0;
			for (int x = 0; x < 16; x++)
			{
				offset.x = x * 0.75f;
				for (int y = 0; y < 16; y++)
				{
					offset.y = y * 0.75f;
					for (int z = 0; z < 16; z++)
					{
						offset.z = z * 0.75f;
						Vector3 worldPosition = chunkPosition + offset;
						worldPositions[i] = worldPosition;
						i++;
					}
				}
			}

			DistanceToCaveSurface(worldPositions, distances, representativeCaveShapes);
			for (i = 0; i < distances.Length; i++)
			{
				float distance = distances[i];
				caveShape = representativeCaveShapes[i];
				// Above -2 the voxel is in the shape or its outer wall; everything further away is
				// left untouched.
				if (distance > -2f)
				{
					var originalVoxel = chunkData[i];
					if (originalVoxel.Volume == 0) // Carving from nothing is unnecessary
					{
						continue;
					}
					if (caveShape != null)
					{
						// Biotope lookup is cached across voxels; layer ids change only when the
						// representative shape's biotope differs.
						if (caveShape.BiotopeId != lastBiotopeId)
						{
							biotope = g.DB.GetBiotope(caveShape.BiotopeId);
							floorLayerId = (byte)biotope.BottomLayer.ID.m_Id;
							wallLayerId = (byte)biotope.TopLayer.ID.m_Id;
							lastBiotopeId = caveShape.BiotopeId;
						}

						doNotChangeWallVoxelType = caveShape.DoNotChangeWallVoxelType;
					}
					// Negative distance is outer wall: volume is kept and only a full voxel may
					// get the floor material.
					if (distance < 0f)
					{
						if (originalVoxel.Volume == 255)
						{
							if (doNotChangeWallVoxelType)
							{
								chunkData[i].Volume = originalVoxel.Volume;
							}
							else
							{
								chunkData[i].Set(floorLayerId, originalVoxel.Volume); // not 0!
							}
						}
						continue;
					}
					wallNoise = GetWallNoise(caveShape);
					// At distance 0 (free space) noise is skipped so the voxel becomes fully empty
					// after clamping.
					float a = distance == 0f ? 0f : (float)wallNoise.GetValue(worldPositions[i].x, worldPositions[i].y, worldPositions[i].z);
					float floor = caveShape.PavementMembership(worldPositions[i]);
					// On pavement the noise is scaled down by FloorSmoothMutliplier to keep floors
					// flatter; e.g. distance 0.3, noise 0.4, multiplier 0.5 gives volume 0.5.
					float volume = floor > 0f ? distance + a * caveShape.FloorSmoothMutliplier : a + distance;
					volume = Mathf.Clamp01(volume);
					if (doNotChangeWallVoxelType && floor == 0f)
					{
						chunkData[i].Volume = (byte)(255f * volume);
					}
					else
					{
						// Pavement voxels get wallLayerId and the rest get floorLayerId.
						chunkData[i].Set(floor > 0f ? wallLayerId : floorLayerId, (byte)(255f * volume));
					}
					// saving biotope
					biomeData.SetCaveBiotope(chunkCoordinates.x, chunkCoordinates.y, chunkCoordinates.z, (int)caveShape.BiotopeId);
				}
			}

			_noises = null; _noiseBuilder = null;

			Allocator.FreeArray(worldPositions);
			Allocator.FreeArray(distances);
			Allocator.FreeArray(representativeCaveShapes);
		}

		/// <summary>Use it when the whole CaveData is deserialized.</summary>
		public void GenerateVeinChunk(Vector3 chunkPosition, VectorI3 chunkCoordinates, ByteData[] chunkData, Dictionary<AssetID, LibNoise.IModule> noises, YlandNoiseBuildContext noiseBuilder)
		{
			_noises = noises;
			_noiseBuilder = noiseBuilder;

			Vector3 offset;
			ICaveShape caveShape;

			AssetID lastVeinId = AssetID.INVALID;
			byte lastVeinType = 0;

			var worldPositions = Allocator.MallocArray<Vector3>(16 * 16 * 16);
			var distances = Allocator.MallocArray<float>(16 * 16 * 16);
			var representativeCaveShapes = Allocator.MallocArray<ICaveShape>(16 * 16 * 16);

			// Swapping these two for loops would change the result. (At this moment) 
			// This has to be exactly the same as in SuperChunkMeshProducer.Produce(int chunkIndex)
			int i = 0;
			for (int x = 0; x < 16; x++)
			{
				offset.x = x * 0.75f;
				for (int y = 0; y < 16; y++)
				{
					offset.y = y * 0.75f;
					for (int z = 0; z < 16; z++)
					{
						offset.z = z * 0.75f;
						Vector3 worldPosition = chunkPosition + offset;
						worldPositions[i] = worldPosition;
						i++;
					}
				}
			}

			DistanceToCaveSurface(worldPositions, distances, representativeCaveShapes);
			for (i = 0; i < distances.Length; i++)
			{
				float distance = distances[i];
				caveShape = representativeCaveShapes[i];
				// Veins go only on voxels inside the shape (distance >= 0), not in the outer wall
				// band.
				if (distance >= 0f)
				{
					if (chunkData[i].Volume == 0) // Applying veins before cave surface is wrong, so optimization!
					{
						continue;
					}
					if (caveShape == null) // happens only when we are out of the shape
					{
						continue;
					}
					// Vein lookup is cached per vein id; an INVALID vein maps to type 0, which
					// leaves the voxel type unchanged.
					if (caveShape.Vein != lastVeinId)
					{
						lastVeinId = caveShape.Vein;
						if (lastVeinId == AssetID.INVALID)
						{
							lastVeinType = 0;
						}
						else
						{
							lastVeinType = (byte)g.DB.GetVein(lastVeinId).VeinType.ID;
						}
					}

					if (lastVeinType != 0)
					{
						chunkData[i].Type = lastVeinType;
					}
				}
			}

			_noises = null; _noiseBuilder = null;

			Allocator.FreeArray(worldPositions);
			Allocator.FreeArray(distances);
			Allocator.FreeArray(representativeCaveShapes);
		}

		/// <summary>
		/// Noise modules are built lazily once per WallNoise id and shared through the passed
		/// dictionary.
		/// </summary>
		private IModule GetWallNoise(ICaveShape representativeShape)
		{
			IModule noise;
			if (!_noises.TryGetValue(representativeShape.WallNoise, out noise))
			{
				YNoise module = g.DB.GetNoise(representativeShape.WallNoise);
				noise = module.Noise.CreateNoise(_noiseBuilder);
				_noises[representativeShape.WallNoise] = noise;
			}
			return noise;
		}

		/// <summary>
		/// Combines all shapes per point: if any shape contains it, the smallest such distance
		/// wins; otherwise the value closest to zero among the outside distances.
		/// </summary>
		public void DistanceToCaveSurface(Vector3[] worldPositions, float[] distances, ICaveShape[] representativeCaveShapes)
		{
			// With one shape its distances are used directly, including negative outer-wall
			// values.
			if (_caveShapes.Count == 1)
			{
				_caveShapes[0].DistanceToSurface(worldPositions, distances, 0);
				ICaveShape rep = _caveShapes[0];
				for (int i = 0; i < representativeCaveShapes.Length; i++)
				{
					representativeCaveShapes[i] = rep;
				}
				return;
			}
			// representativeShape is declared outside the point loop and reset for each point,
			// so it is the first containing shape found for that point.
			ICaveShape representativeShape = null;
			// One 4096-float slice per shape, so the buffer grows linearly with shape count; a
			// chunk must have 16x16x16 positions.
			float[] caveDistances = Allocator.MallocArray<float>(16 * 16 * 16 * _caveShapes.Count);
			for (int i = 0; i < _caveShapes.Count; i++)
			{
				// 4096 floats for each caveShape distance computation
				_caveShapes[i].DistanceToSurface(worldPositions, caveDistances, i * 16 * 16 * 16);
			}
			for (int worldPositionId = 0; worldPositionId < representativeCaveShapes.Length; worldPositionId++)
			{
				float bestDistance = -1f;
				float worstDistance = float.MinValue;
				representativeShape = null;
				for (int caveShapeId = 0; caveShapeId < _caveShapes.Count; caveShapeId++)
				{
					// We really want to keep these in long arrays, because GetDistance
					// of caveShapes is called much more times than this distance method, 
					// because of the lights, so we are sucking them into L2 cache
					float distanceToThisCaveShape = caveDistances[caveShapeId * 16 * 16 * 16 + worldPositionId];
					// If the point is inside or the outerwall of any cave shape we are interested in that cave shape
					if (distanceToThisCaveShape >= 0f)
					{
						// Starting at 1 caps the result at 1 while taking the minimum over
						// containing shapes.
						if (bestDistance < 0f)
						{
							bestDistance = 1f;
						}
						bestDistance = Mathf.Min(bestDistance, distanceToThisCaveShape);
						if (representativeShape == null)
						{
							representativeShape = _caveShapes[caveShapeId];
						}
					}
					else
					{
						// We are interested in the position's DISTANCE to the shape if no shape contains it
						// close to a shape (its distanceToThisCaveShape is closer to 0), the more it is likely to be in the air
						worstDistance = Mathf.Max(worstDistance, distanceToThisCaveShape);
					}
				}

				representativeCaveShapes[worldPositionId] = representativeShape;

				if (bestDistance >= 0f)
				{ // Point is in the air
					distances[worldPositionId] = bestDistance;
				}
				else
				{
					distances[worldPositionId] = worstDistance;
				}
			}
			Allocator.FreeArray(caveDistances);
		}

		public void Serialize(BinarySerializer bs)
		{
			// Only shape ids are written; shapes themselves are stored once in CaveData.
			bs.Write(_caveShapes.Count);
			for (int i = 0; i < _caveShapes.Count; i++)
			{
				bs.Write(_caveShapes[i].ShapeId);
			}
		}

		public static CaveChunkData Deserialize(BinaryDeserializer bd, int ylandSettingsVersion, CaveData caves)
		{
			var caveChunkData = new CaveChunkData();

			int count = bd.ReadInt();
			var caveShapes = new List<ICaveShape>();
			caveChunkData._caveShapes = caveShapes;
			for (int i = 0; i < count; i++)
			{
				uint shapeId = bd.ReadUInt();
				// Reinit will be done later
				caveShapes.Add(caves.GetCaveShape(shapeId));
			}
			return caveChunkData;
		}
		//----------------------------------------------------------------------------------------------------
		// ~SERIALIZATION
		//----------------------------------------------------------------------------------------------------
	}
}
