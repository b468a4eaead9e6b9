/*
 * Runs one fluid-flow step per chunk. For each chunk, LoadSimulationData copies the chunk and a
 * one-voxel border from its neighbor chunks into padded thread-local arrays. SimulateFluid then
 * moves each fluid's volume, first downward and then sideways toward lower neighbors.
 * StoreSimulationData writes every changed cell back into the center chunk and its neighbors,
 * recording flush info and per-chunk change bounds. GetDirtyChunks widens those change records to
 * the neighbor chunks whose shared faces were touched. GetChunksToSimulate lists the chunks that
 * carry fluid data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ylands;
using Debug = UnityEngine.Debug;

namespace TerrainEngine
{
	/// <summary>
	/// One bit per voxel type. LoadSimulationData sets bit `type` for each non-empty, non-collision
	/// voxel it copies, and SimulateBlockFluids tests bit `VoxelID`.
	/// </summary>
	public struct VTypeBitSet
	{
		public ulong Bits;

		public VTypeBitSet(ulong bits)
		{
			this.Bits = bits;
		}


	}
}

namespace TerrainEngine.Fluid
{
	public static class FluidSimulation
	{

		/// <summary>
		/// Indexes both the region copy table and VTypesInRegion, and its order is the order in
		/// which loading and storing walk the regions. There is no region above the center chunk,
		/// which matches the zero y padding after the chunk data.
		/// </summary>
		private enum SimulationRegion
		{
			_BEGIN,

			Center = _BEGIN,

			/// <summary> dataBegin = start+{0, -1, 0}, size = size.X*size.Z,  ChunkNeig {0, -1, 0} </summary>
			NeighborYPrev,

			/// <summary> dataBegin = start+{-1, 0, 0}, size = size.Y*size.Z, ChunkNeig {-1, 0, 0} </summary>
			NeighborXPrev,

			/// <summary> dataBegin = start+{size.X, 0, 0}, size = size.Y*size.Z, ChunkNeig {+1, 0, 0} </summary>
			NeighborXNext,

			/// <summary> dataBegin = start+{0, 0, -1}, size = size.X*size.Y, ChunkNeig {0, 0, -1} </summary>
			NeighborZPrev,

			/// <summary> dataBegin = start+{0, 0, +size.Z}, size = size.X*size.Y, ChunkNeig {0, 0, +1} </summary>
			NeighborZNext,

			/// <summary> the number of used regions </summary>
			_COUNT = 6,
			_END = _COUNT
		}

		/// <summary>
		/// Per-thread scratch space. It holds the center chunk plus one copied layer from each
		/// neighbor, in flat arrays whose index offsets are the properties below.
		/// </summary>
		private sealed class SimulationData
		{
			private static readonly VectorI3 PaddBeforeChunkData = new VectorI3(1, 1, 1);
			/// <summary>
			/// Size is VoxelsPerChunk + (2,1,2). For 16x16x16 chunks that gives 18x17x18, or 5508
			/// cells.
			/// </summary>
			private static readonly VectorI3 PaddAfterChunkData  = new VectorI3(1, 0, 1);

			/// <summary>
			/// Reused for each fluid cell to collect at most four side neighbors: forward,
			/// backward, left and right.
			/// </summary>
			public readonly FlowNeighbor[] TempFlowNeighbors = new FlowNeighbor[4];

			public readonly VTypeBitSet[] VTypesInRegion = new VTypeBitSet[(int)SimulationRegion._COUNT];

			public byte[]        VTypes;
			public FluidDirections[]    Directions;
			public byte[]        FluidVolumes;

			public ChunkNeighborhoodVoxelCopy[] SourceDataRegions;

			public VectorI3 VoxelsPerChunk;
			public VectorI3 Size;

			/// <summary>
			/// These offsets mean z varies fastest, then y, then x. With Size (18,17,18), Up is 18
			/// and Right is 306.
			/// </summary>
			public int OffsetForward { get { return 1; } }
			public int OffsetUp      { get { return Size.z; } }
			public int OffsetRight   { get { return Size.y * Size.z; } }

			public int OffsetDown  { get { return -Size.z; } }
			public int OffsetLeft  { get { return -Size.y * Size.z; } }
			public int OffsetBack  { get { return -1; } }

			/// <summary>
			/// Reallocates only when the chunk size differs from the last call. Otherwise the
			/// arrays are reused, because LoadSimulationData rewrites all of them for every chunk.
			/// </summary>
			public void AllocateArrays(VectorI3 voxelsPerChunk)
			{
				if(VoxelsPerChunk != voxelsPerChunk )
				{
					VoxelsPerChunk	= voxelsPerChunk;
					Size			= voxelsPerChunk + PaddBeforeChunkData + PaddAfterChunkData;
					
					int sizeWithBorders = Size.size;
					Directions		= new FluidDirections[sizeWithBorders];
					FluidVolumes	= new byte[sizeWithBorders];
					VTypes			= new byte[sizeWithBorders];

					SourceDataRegions    = FlowRegions.Get(voxelsPerChunk);
				}
			}



			/// <summary>
			/// Describes each region copy. ChunkOffset picks a chunk in the 3x3x3 neighborhood
			/// where (1,1,1) is the chunk itself. ChunkBegin is the first voxel inside that chunk,
			/// and DataBegin is where that voxel lands in the padded arrays. For example,
			/// NeighborYPrev copies the top layer (y = VoxelsPerChunk.y-1) of the chunk below into
			/// padded row y=0.
			/// </summary>
			private class FlowRegions
			{
				public readonly ChunkNeighborhoodVoxelCopy[] Regions;
				public readonly VectorI3 VoxelsPerChunk;
				private static FlowRegions _cachedRegions = null;

				private FlowRegions(VectorI3 voxelsPerChunk)
				{
					VoxelsPerChunk = voxelsPerChunk;
					Regions = new ChunkNeighborhoodVoxelCopy[(int)SimulationRegion._COUNT];

					//Center
					Regions[(int)SimulationRegion.Center] = new ChunkNeighborhoodVoxelCopy()
					{
						Size        = voxelsPerChunk,
						ChunkBegin  = new VectorI3(0, 0, 0),
						DataBegin   = SimulationData.PaddBeforeChunkData,
						ChunkOffset = new VectorI3(1, 1, 1),
					};

					//ChunkPrevY
					Regions[(int)SimulationRegion.NeighborYPrev] = new ChunkNeighborhoodVoxelCopy()
					{
						Size        = new VectorI3(voxelsPerChunk.x, 1, voxelsPerChunk.z),
						ChunkBegin  = new VectorI3(0, voxelsPerChunk.y-1, 0),
						DataBegin   = new VectorI3(1, 0, 1),
						ChunkOffset = new VectorI3(1, 0, 1),
					};

					//ChunkNextX
					Regions[(int)SimulationRegion.NeighborXNext] = new ChunkNeighborhoodVoxelCopy()
					{
						Size        = new VectorI3(1, voxelsPerChunk.y, voxelsPerChunk.z),
						ChunkBegin  = new VectorI3(0, 0, 0),
						DataBegin   = new VectorI3(voxelsPerChunk.x + 1, 1, 1),
						ChunkOffset = new VectorI3(2, 1, 1),
					};

					//ChunkPrevX
					Regions[(int)SimulationRegion.NeighborXPrev] = new ChunkNeighborhoodVoxelCopy()
					{
						Size        = new VectorI3(1, voxelsPerChunk.y, voxelsPerChunk.z),
						ChunkBegin  = new VectorI3(voxelsPerChunk.x-1, 0, 0),
						DataBegin   = new VectorI3(0, 1, 1),
						ChunkOffset = new VectorI3(0, 1, 1),
					};

					//ChunkNextZ
					Regions[(int)SimulationRegion.NeighborZNext] = new ChunkNeighborhoodVoxelCopy()
					{
						Size        = new VectorI3(voxelsPerChunk.x, voxelsPerChunk.y, 1),
						ChunkBegin  = new VectorI3(0, 0, 0),
						DataBegin   = new VectorI3(1, 1, voxelsPerChunk.z + 1),
						ChunkOffset = new VectorI3(1, 1, 2),
					};

					//ChunkPrevZ
					Regions[(int)SimulationRegion.NeighborZPrev] = new ChunkNeighborhoodVoxelCopy()
					{
						Size        = new VectorI3(voxelsPerChunk.x, voxelsPerChunk.y, 1),
						ChunkBegin  = new VectorI3(0, 0, voxelsPerChunk.z-1),
						DataBegin   = new VectorI3(1, 1, 0),
						ChunkOffset = new VectorI3(1, 1, 0),
					};
				}

				/// <summary>
				/// Keeps a single cached entry. A different chunk size replaces it, and the
				/// returned array is shared by every SimulationData that asked for that size.
				/// </summary>
				public static ChunkNeighborhoodVoxelCopy[] Get(VectorI3 voxelsPerChunk)
				{
					FlowRegions regions = _cachedRegions;
					if (regions != null && _cachedRegions.VoxelsPerChunk == voxelsPerChunk)
					{
						return regions.Regions;
					}

					regions = new FlowRegions(voxelsPerChunk);
					_cachedRegions = regions;
					return regions.Regions;
				}
			}

			public VectorI3 CenterChunkDataBegin
			{
				get { return PaddBeforeChunkData; }
			}
		}

		/// <summary>
		/// A side neighbor's index in the padded arrays, plus the direction written on that
		/// neighbor when fluid moves into it.
		/// </summary>
		private struct FlowNeighbor
		{
			public short  Index;
			public FluidDirections Direction;

			public FlowNeighbor(int neighborIndex, FluidDirections direction)
			{
				this.Index = (short)neighborIndex;
				Direction = direction;
			}
		}

		/// <summary>
		/// Marks voxels that the collision structure reports as full. Such cells are never written
		/// back by StoreSimulationData.
		/// </summary>
		private const byte kFullVoxelVType = 255;

		/// <summary>
		/// For each listed chunk, loads the padded data once. It then runs SimulateFluid for every
		/// fluid whose voxel type appears in the center region, and stores the results only if at
		/// least one fluid changed.
		/// </summary>
		public static void SimulateBlockFluids(TaskThread thread, FluidInformation[] fluids, TerrainBlock terrain, FluidBlockData fluidBlockData, VTypeBitSet fluidVTypes, List<int> chunksToSimulate, FlushInfo outFlushInfo, List<ChunkFluidChangeInfo> outChanges)
		{
			var threadLocal = thread.GetOrCreateThreadLocal<SimulationData>();
			var voxelsPerChunk                   = terrain.Information.VoxelsPerChunk;
			threadLocal.AllocateArrays(voxelsPerChunk);

			for( int ci=0; ci<chunksToSimulate.Count; ci++ )
			{
				var chunkId = chunksToSimulate[ci];

				var chunk = new TerrainChunk(terrain, chunkId);

				LoadSimulationData(thread, terrain, chunk, fluidBlockData, threadLocal);
			
				// Only the center region's types gate simulation, so fluid that sits only in a
				// border layer does not trigger a step for this chunk.
				var fluidVTypesInRegion = threadLocal.VTypesInRegion[0]; //data for the center region
				FluidBitSet changedFluidVolumes = new FluidBitSet();
				//only do steps if there are any tracked fluid voxels
				for (int j = 0; j < fluids.Length; j++)
				{
					FluidInformation fluid = fluids[j];

					//if there's no fluid in the chunk, there's no need to simulate fluidum
					if( ((fluidVTypesInRegion.Bits >> fluid.VoxelID) & 1) != 0 )
					{
						int fluidVoxels = 0;
						if( SimulateFluid(thread, threadLocal, fluid, out fluidVoxels) )
						{
							//mark the fluid as changed
							changedFluidVolumes.Bits |= 1 << j;
						}
					}
				}

				if (changedFluidVolumes.Bits != 0)
				{
					StoreSimulationData(threadLocal, terrain, chunk, changedFluidVolumes, outFlushInfo, outChanges);
				}
			}
		}

		/// <summary>
		/// Adds each changed chunk and, when the change bounds reach a face, the neighbor across
		/// it: min.x or min.z at 0, or max.x, max.y or max.z at VoxelsPerChunk-1. For example, a
		/// change reaching x=15 in a 16-wide chunk also adds chunk offset (2,1,1). No check is made
		/// on min.y, so the chunk below is not added here.
		/// </summary>
		public static void GetDirtyChunks(List<ChunkFluidChangeInfo> changes, VectorI3 voxelsPerChunk, IntSet outDirtyChunksRefs)
		{
			VectorI3 voxelsPerChunkMinusOne = voxelsPerChunk - new VectorI3(1, 1, 1);

			TerrainChunk neighbor = new TerrainChunk();
			for( int changeIndex=0; changeIndex<changes.Count; changeIndex++)
			{
				var change = changes[changeIndex];
				var changedChunk = change.Chunk;
				outDirtyChunksRefs.Add(changedChunk.Ref.Packed);


				VectorI3 min = change.RegionMin;
				VectorI3 max = change.RegionMax;

				if (min.x == 0)
				{
					neighbor = changedChunk[0, 1, 1];
					if (neighbor.IsValid)
						outDirtyChunksRefs.Add(neighbor.Ref.Packed);
				}
				if (min.z == 0)
				{
					neighbor = changedChunk[1, 1, 0];
					if (neighbor.IsValid)
						outDirtyChunksRefs.Add(neighbor.Ref.Packed);
				}
				if (max.x == voxelsPerChunkMinusOne.x)
				{
					neighbor = changedChunk[2, 1, 1];
					if (neighbor.IsValid)
						outDirtyChunksRefs.Add(neighbor.Ref.Packed);
				}
				if (max.y == voxelsPerChunkMinusOne.y)
				{
					neighbor = changedChunk[1, 2, 1];
					if (neighbor.IsValid)
						outDirtyChunksRefs.Add(neighbor.Ref.Packed);
				}
				if (max.z == voxelsPerChunkMinusOne.z)
				{
					neighbor = changedChunk[1, 1, 2];
					if (neighbor.IsValid)
						outDirtyChunksRefs.Add(neighbor.Ref.Packed);
				}
			}
		}

		/// <summary>
		/// Adds every chunk id of the block for which fluidBlock reports data.
		/// </summary>
		public static void GetChunksToSimulate(FluidBlockData fluidBlock, IntSet outChunks)
		{
			int chunkCount = fluidBlock.Terrain.Information.ChunkCount;
			for (int chunkId = 0; chunkId < chunkCount; chunkId++)
			{
				if (fluidBlock.HasData(chunkId))
				{
					outChunks.Add(chunkId);
				}
			}
		}

		/// <summary>
		/// Fills the padded arrays from the center chunk and the five neighbor regions, and records
		/// each region's voxel-type bitset.
		/// </summary>
		private static void LoadSimulationData(TaskThread thread, TerrainBlock terrain, TerrainChunk chunk, FluidBlockData FData, SimulationData outSimData)
		{
			VectorI3 voxelsPerChunk = terrain.Information.VoxelsPerChunk;
			VectorI3 size = outSimData.Size;

			byte[] fluidVolumes		= outSimData.FluidVolumes;
			byte[] voxelVTypes		= outSimData.VTypes;
			FluidDirections[] fluidDirections	= outSimData.Directions;

			// Cells that no region covers keep type and volume 255, so they look like full voxels.
			// These are the padding corners, the x/z edge of the bottom layer, and every region
			// whose chunk is missing.
			ArrayUtility.Memset(fluidVolumes,  255, 0, fluidVolumes.Length);
			ArrayUtility.Memset(voxelVTypes,   255, 0, voxelVTypes.Length);
			
			Array.Clear(fluidDirections, 0, fluidDirections.Length);
			
			ChunkNeighborhoodVoxelCopy[] sourceRegions = outSimData.SourceDataRegions;

			int regionIndex;
			for (regionIndex = 0; regionIndex < sourceRegions.Length; regionIndex++)
			{
				ChunkNeighborhoodVoxelCopy sourceRegion = sourceRegions[regionIndex];
			
				TerrainChunk srcChunk = chunk[sourceRegion.ChunkOffset.x, sourceRegion.ChunkOffset.y, sourceRegion.ChunkOffset.z];
				VTypeBitSet vtypesInChunk = new VTypeBitSet();
				// A missing chunk gets an empty bitset, and its cells stay at 255.
				if (!srcChunk.IsValid) //there is no chunk at this position 
				{
					outSimData.VTypesInRegion[regionIndex] = vtypesInChunk;
					continue;
				}

				CCollisionStructure.BlockCollisionTree blockCollData = CCollisionStructure.Instance.GetBlockCollisionInfo(srcChunk.Block.Coordinates);
				VectorI3 blockStart = srcChunk.Start;
				ByteData[] src = srcChunk.Block.Voxels.GetChunkData(srcChunk.ChunkId);
				FluidBlockData srcFluidBlock = srcChunk.Block.GetUserData<FluidBlockData>(typeof(FluidBlockData));
				// Either source array may be null. A null fluid array loads as zero volume with no
				// direction, and a null voxel array as empty voxels.
				FluidVoxelData[] srcFluidVolumes = srcFluidBlock != null ? srcFluidBlock.GetChunkData(srcChunk.ChunkId) : null;

				VectorI3 row = new VectorI3();
				for (row.x = 0; row.x < sourceRegion.Size.x; row.x++)
				{
					for (row.y = 0; row.y < sourceRegion.Size.y; row.y++)
					{
						row.z = 0;

						// Both indices step together along z, because z is the fastest-varying
						// axis in both layouts.
						int targetIndex = TerrainDatas.CoordToAddress(sourceRegion.DataBegin + row, size);
						int sourceIndex = TerrainDatas.CoordToAddress(sourceRegion.ChunkBegin + row, voxelsPerChunk);

						for (; row.z < sourceRegion.Size.z; row.z++, targetIndex++, sourceIndex++)
						{
							if (srcFluidVolumes != null) // CSteamBlocks::CleanupFluidEntities can clear the data
							{
								fluidDirections[targetIndex] = (FluidDirections)srcFluidVolumes[sourceIndex].Direction;
								fluidVolumes[targetIndex]	 = srcFluidVolumes[sourceIndex].Volume;
							}
							else
							{
								fluidDirections[targetIndex] = FluidDirections.NONE;
								fluidVolumes[targetIndex]	 = 0;
							}
							ByteData srcVoxel = new ByteData();

							if (src != null) // CSteamVoxels::FillVoxel can clear the data (e.g. for blocks above ground or for blocks that are beloww ground)
							{
								srcVoxel = src[sourceIndex];
							}

							// The collision check wins over the stored voxel type. Full cells are
							// not added to the bitset, and they lose any fluid volume loaded
							// above.
							if (blockCollData != null && CCollisionStructure.IsFullVoxel(blockCollData, blockStart + sourceRegion.ChunkBegin + row))
							{
								voxelVTypes[targetIndex] = kFullVoxelVType;
								fluidVolumes[targetIndex] = kFullVoxelVType; // We need to set the fluid volume so that it does not flow in but can flow out
							}
							else if (srcVoxel.Type != 0)
							{
								voxelVTypes[targetIndex] = srcVoxel.Type;
								vtypesInChunk.Bits |= (ulong)1 << srcVoxel.Type;
							}
							else
							{
								voxelVTypes[targetIndex] = 0;
							}
						}
					}
				}

				outSimData.VTypesInRegion[regionIndex] = vtypesInChunk;
			}
		}

		private static int GetTotalFluidVolume(SimulationData simData)
		{
			return 0;
		}

		public static void CheckConsistency(FluidVoxelData[] fluids, ByteData[] voxels)
		{
		}

		/// <summary>
		/// Runs one flow pass for one fluid over the center region of the padded arrays. It returns
		/// whether any volume moved and outputs how many cells hold this fluid afterwards.
		/// </summary>
		private static bool SimulateFluid(TaskThread Thread, SimulationData simData, FluidInformation fluid, out int outFluidVoxels)
		{
			int oldVolume = GetTotalFluidVolume(simData);

			byte    fluidVType		= (byte)fluid.VoxelID;
			int     offsetRight		= simData.OffsetRight;
			int     offsetForward	= simData.OffsetForward;
			int     offsetUp		= simData.OffsetUp;
			int     viscosity		= fluid.Viscosity;

			VectorI3 chunkDataStart = simData.CenterChunkDataBegin;
			VectorI3 chunkDataEnd	= chunkDataStart + simData.VoxelsPerChunk;

			bool fluidDidChange = false;
			byte[] fluidVolumes = simData.FluidVolumes;
			byte[] voxelVTypes = simData.VTypes;
			FluidDirections[] fluidDirections = simData.Directions;
			FlowNeighbor[] flowNeighbors = simData.TempFlowNeighbors;


			// Rows go upward in y, so fluid pushed down lands in a row that has already been
			// visited and falls at most one layer per call. Cells newly reached at +z or +x are
			// visited later in the same call.
			for (int row_y = chunkDataStart.y; row_y < chunkDataEnd.y; row_y++)
			{
				for (int row_x = chunkDataStart.x; row_x < chunkDataEnd.x; row_x++)
				{
					int row_z = chunkDataStart.z;
					int i = TerrainDatas.CoordToAddress(row_x, row_y, row_z, simData.Size);
					for (; row_z < chunkDataEnd.z; row_z++, i++)
					{
						if (voxelVTypes[i] != fluidVType)
							continue;

						int validNeighbors = 0;
				
						//Check below
						int neighborIndex = i - offsetUp;
						// Flows into the cell below when it is empty or the same fluid and not
						// full. For example, 200 over 100 moves min(200, 155) = 155, leaving 45
						// above and 255 below.
						if( voxelVTypes[neighborIndex] == 0 || voxelVTypes[neighborIndex] == fluidVType )
						{
							if(fluidVolumes[neighborIndex] < 255)
							{
								int volumeBelow = 255 - fluidVolumes[neighborIndex];
								volumeBelow = fluidVolumes[i] < volumeBelow ? fluidVolumes[i] : volumeBelow;
								fluidVolumes[i]			   = (byte)(fluidVolumes[i]			 - volumeBelow);
								fluidVolumes[neighborIndex] = (byte)(fluidVolumes[neighborIndex] + volumeBelow);
								//NOTE: this actually is wrong, but seems to create nicer results
								fluidDirections[i]		   =
								fluidDirections[neighborIndex] = FluidDirections.BOTTOM;
								voxelVTypes[neighborIndex] = fluidVType;
								fluidDidChange = true;

								if (fluidVolumes[i] == 0)
								{
									continue;
								}
							}
						}

						//check sides
						int maxHeight = 0;
						// A side takes fluid only if its volume is below the cell's volume minus
						// viscosity. With volume 100 and viscosity 10, a neighbor at 89 qualifies
						// but one at 90 does not.
						neighborIndex = i + offsetForward;
						if (voxelVTypes[neighborIndex] == 0 || voxelVTypes[neighborIndex] == fluidVType)
						{
							if (fluidVolumes[neighborIndex] < fluidVolumes[i] - viscosity)
							{
								flowNeighbors[validNeighbors++] = new FlowNeighbor(neighborIndex, FluidDirections.FORWARD);
								maxHeight += fluidVolumes[neighborIndex];
							}
						}

						neighborIndex = i - offsetForward;
						if (voxelVTypes[neighborIndex] == 0 || voxelVTypes[neighborIndex] == fluidVType)
						{
							if (fluidVolumes[neighborIndex] < fluidVolumes[i] - viscosity)
							{
								flowNeighbors[validNeighbors++] = new FlowNeighbor(neighborIndex, FluidDirections.BACKWARD);
								maxHeight += fluidVolumes[neighborIndex];
							}
						}

						neighborIndex = i - offsetRight;
						if (voxelVTypes[neighborIndex] == 0 || voxelVTypes[neighborIndex] == fluidVType)
						{
							if (fluidVolumes[neighborIndex] < fluidVolumes[i] - viscosity)
							{
								flowNeighbors[validNeighbors++] = new FlowNeighbor(neighborIndex, FluidDirections.LEFT);
								maxHeight += fluidVolumes[neighborIndex];
							}
						}

						neighborIndex = i + offsetRight;
						if (voxelVTypes[neighborIndex] == 0 || voxelVTypes[neighborIndex] == fluidVType)
						{
							if (fluidVolumes[neighborIndex] < fluidVolumes[i] - viscosity)
							{
								flowNeighbors[validNeighbors++] = new FlowNeighbor(neighborIndex, FluidDirections.RIGHT);
								maxHeight += fluidVolumes[neighborIndex];
							}
						}

						if (validNeighbors == 0) //if there's no neighbors, the fluid could not have changed
						{
							fluidDirections[i] = FluidDirections.NONE;
							continue;
						}
						maxHeight += fluidVolumes[i];

						//flow
						if( validNeighbors == 1 )
						{
							// The count of qualifying sides picks the split. The cell and its
							// neighbors share their total evenly, and only the neighbors in the
							// list take part.
							FlowOne(fluidVolumes, fluidDirections, i, flowNeighbors[0]);
						}
						else if (validNeighbors == 2)
						{
							FlowTwo(fluidVolumes, fluidDirections, i, flowNeighbors[0], flowNeighbors[1]);
						}
						else if (validNeighbors == 3)
						{
							FlowThree(fluidVolumes, fluidDirections, i, flowNeighbors[0], flowNeighbors[1], flowNeighbors[2]);
						}
						else
						{
							// Four qualifying sides means all four, so FlowFour addresses them
							// through the offsets directly.
							FlowFour(fluidVolumes, fluidDirections, i, offsetRight, offsetForward);
						}
						
						fluidDidChange = true;

						//mark new fluid neighbors
						for (int r = 0; r < validNeighbors; r++)
							voxelVTypes[flowNeighbors[r].Index] = fluidVType;

						int newVolume = GetTotalFluidVolume(simData);
						if (newVolume != oldVolume)
						{
							Debug.LogError("total volume change");
						}
					}
				}
			}

			int numFluidVoxels = 0;

			// This sweep covers the whole padded array, borders included, and makes each cell's
			// type agree with its volume for this fluid.
			for (int i = 0, iend = simData.FluidVolumes.Length; i < iend; i++)
			{
				if (fluidVolumes[i] == 0 && voxelVTypes[i] == fluidVType)
				{
					voxelVTypes[i] = 0;
				}
				else if (fluidVolumes[i] > 0 && voxelVTypes[i] == 0)
				{
					// An empty-typed cell holding volume becomes this fluid. That includes cells
					// whose volume was loaded from fluid data while their voxel type was 0.
					voxelVTypes[i] = fluidVType;
					numFluidVoxels++;
				}
				else if (voxelVTypes[i] == fluidVType)
				{
					numFluidVoxels++;
				}
			}

			if (GetTotalFluidVolume(simData) != oldVolume)
			{
				Debug.LogError("volume mismatch xx");
			}

			outFluidVoxels = numFluidVoxels;
			return fluidDidChange;
		}

		/// <summary>
		/// Splits the pair's total in half and gives an odd unit to the neighbor. For example, 9
		/// and 4 make 13, leaving 6 in the cell and 7 in the neighbor.
		/// </summary>
		private static void FlowOne(byte[] volumes, FluidDirections[] directions, int i, FlowNeighbor neighbor)
		{
			int half = (volumes[i] + volumes[neighbor.Index])>>1;
			int rest = (volumes[i] + volumes[neighbor.Index]) &  1;

			volumes[i] = (byte)half;
			volumes[neighbor.Index] = (byte)(half + rest);
			directions[neighbor.Index] = neighbor.Direction;
		}

		/// <summary>
		/// Gives each of the three cells a third of the total. The remainder goes to n2 if the
		/// cell's own direction equals n2's direction, and otherwise to n1. For example, 10, 2 and
		/// 2 give third 4 and rest 2, so n2 or n1 ends at 6.
		/// </summary>
		private static void FlowTwo(byte[] volumes, FluidDirections[] directions, int i, FlowNeighbor n1, FluidSimulation.FlowNeighbor n2)
		{
			int third = (volumes[i] + volumes[n1.Index] + volumes[n2.Index]) / 3;
			int rest  = (volumes[i] + volumes[n1.Index] + volumes[n2.Index]) % 3;

			volumes[i] = 
			volumes[n1.Index] =
			volumes[n2.Index] = (byte)third;

			directions[n1.Index]	   = n1.Direction;
			directions[n2.Index]	   = n2.Direction;

			if (rest != 0)
			{
				if (directions[i] == n2.Direction)
				{
					volumes[n2.Index] = (byte)(rest + third);
				}
				else
				{
					volumes[n1.Index] = (byte)(rest + third);
				}
			}
		}

		/// <summary>
		/// Gives each of the four cells a quarter of the total. The remainder goes to the neighbor
		/// whose direction matches the cell's own, checking n2 then n3, and falls back to n1. For
		/// example, 20, 3, 3 and 3 give 7 each with 1 left over.
		/// </summary>
		private static void FlowThree(byte[] volumes, FluidDirections[] directions, int i, FlowNeighbor n1, FlowNeighbor n2, FlowNeighbor n3)
		{
			int fourth = (volumes[i] + volumes[n1.Index] + volumes[n2.Index] + volumes[n3.Index]) >> 2;
			int rest   = (volumes[i] + volumes[n1.Index] + volumes[n2.Index] + volumes[n3.Index]) & 3;

			volumes[i] =
			volumes[n1.Index] =
			volumes[n2.Index] = 
			volumes[n3.Index] = (byte)fourth;
				
			directions[n1.Index]	= n1.Direction;
			directions[n2.Index]	= n2.Direction;
			directions[n3.Index]	= n3.Direction;

			if (rest != 0)
			{
				if (directions[i] == n2.Direction)
				{
					volumes[n2.Index] = (byte)(rest + fourth);
				}
				else if (directions[i] == n3.Direction)
				{
					volumes[n3.Index] = (byte)(rest + fourth);
				}
				else
				{
					volumes[n1.Index] = (byte)(rest + fourth);
				}
			}
		}

		/// <summary>
		/// Gives each of the five cells a fifth of the total. The remainder goes to the side
		/// matching the cell's own direction: RIGHT gives +x, FORWARD +z and BACKWARD -z, while any
		/// other direction gives -x. For example, a total of 52 gives 10 each, and the chosen side
		/// gets 12.
		/// </summary>
		private static void FlowFour(byte[] volumes, FluidDirections[] directions, int i, int offsetRight, int offsetForward)
		{
			int fifth = (volumes[i]  + volumes[i + offsetForward] + volumes[i - offsetForward] + volumes[i + offsetRight] + volumes[i - offsetRight]);
			int rest  =  fifth % 5;
			fifth /= 5;

			volumes[i]					= 
			volumes[i + offsetForward]	= 
			volumes[i - offsetForward]	= 
			volumes[i + offsetRight]	= 
			volumes[i - offsetRight]	= (byte)fifth;

			directions[i + offsetForward] = FluidDirections.FORWARD;
			directions[i - offsetForward] = FluidDirections.BACKWARD;
			directions[i + offsetRight]	= FluidDirections.RIGHT;
			directions[i - offsetRight]	= FluidDirections.LEFT;

			if(rest != 0)
			{
				int index = i - offsetRight;
				if (directions[i] == FluidDirections.RIGHT)
				{
					index = i + offsetRight;
				}
				else if (directions[i] == FluidDirections.FORWARD)
				{
					index = i + offsetForward;
				}
				else if (directions[i] == FluidDirections.BACKWARD)
				{
					index = i - offsetForward;
				}
				volumes[index] = (byte)(fifth + rest);
			}
		}

		/// <summary>
		/// Copies changed cells from every region back into the matching chunk. It records each
		/// change in outFlushInfo and appends a ChunkFluidChangeInfo per chunk, with bounds in that
		/// chunk's coordinates.
		/// </summary>
		private static void StoreSimulationData(SimulationData simData, TerrainBlock terrain, TerrainChunk chunk, FluidBitSet changedFluids, FlushInfo outFlushInfo, List<ChunkFluidChangeInfo> outChanges)
		{
			VectorI3 terrainWidthPerChunk = terrain.Information.VoxelsPerChunk;
			ChunkNeighborhoodVoxelCopy[] sourceRegions = simData.SourceDataRegions;
			VectorI3 size					= simData.Size;

			ByteData[] tempVoxels			= null;
			FluidVoxelData[] tempFluidVoxels = null;
			byte[] fluidVolumes				= simData.FluidVolumes;
			FluidDirections[] fluidDirections			= simData.Directions;
			byte[] voxelVTypes				= simData.VTypes;

			for (int regionIndex = 0; regionIndex < sourceRegions.Length; regionIndex++)
			{
				var region = sourceRegions[regionIndex];

				TerrainChunk targetChunk = chunk[region.ChunkOffset.x, region.ChunkOffset.y, region.ChunkOffset.z];

				if( !targetChunk.IsValid )
				{
					continue;
				}

				int changes = 0;

				//pool temp data that is only stored when it's used			
				ByteData[] dst = targetChunk.Block.Voxels.GetChunkData(targetChunk.ChunkId);
				// A chunk without voxel data is written into a pooled temp array. The same temp is
				// reused across regions until a chunk keeps it.
				if( dst == null )
				{
					//pool temp voxels; initialized with null for fluid simulation
					if(tempVoxels == null)
						tempVoxels = terrain.Voxels.GetAllocator().Allocate();
					dst = tempVoxels;
				}

				FluidBlockData FData = targetChunk.Block.Voxels.GetCustomData<FluidBlockData>();
				FluidVoxelData[] dstFluidVolumes = FData.GetChunkData(targetChunk.ChunkId);
				if( dstFluidVolumes == null )
				{
					//pool temp voxels; initialized with null for fluid simulation
					if(tempFluidVoxels == null)
						tempFluidVoxels = FData.GetAllocator().Allocate();
					dstFluidVolumes = tempFluidVoxels;
				}

				// Per-voxel changes for this chunk are added to this flush entry. The entry is
				// dropped again below if nothing changed.
				int chunkInfoIndex = outFlushInfo.GetChunkInfoIndex(targetChunk);

				VectorI3 min = new VectorI3(int.MaxValue, int.MaxValue, int.MaxValue);
				VectorI3 max = new VectorI3(int.MinValue, int.MinValue, int.MinValue);

				VectorI3 index = new VectorI3();
				for (index.x = 0; index.x < region.Size.x; index.x++)
				{
					bool regionMinMaxChangedX = false;
					for (index.y = 0; index.y < region.Size.y; index.y++)
					{
						bool regionMinMaxChangedY = false;
						index.z = 0;
						int regionMajorIndex = TerrainDatas.CoordToAddress(region.DataBegin + index, size);
						int chunkMajorIndex = TerrainDatas.CoordToAddress(region.ChunkBegin + index, terrainWidthPerChunk);

						for (; index.z < region.Size.z; index.z++, regionMajorIndex++, chunkMajorIndex++)
						{
							// Cells of type 255 are skipped: collision-full cells and padding that
							// no region filled.
							if (voxelVTypes[regionMajorIndex] == kFullVoxelVType)
								continue;

							// A cell whose volume and type both match the chunk is skipped, so a
							// change of direction alone is not written.
							if (fluidVolumes[regionMajorIndex] == dstFluidVolumes[chunkMajorIndex].Volume &&
								voxelVTypes[regionMajorIndex]  == dst[chunkMajorIndex].Type)
								continue;

							dstFluidVolumes[chunkMajorIndex].Init(fluidVolumes[regionMajorIndex], (byte)fluidDirections[regionMajorIndex]);
							byte fluidForVoxels = FluidVoxelData.FluidToVoxelVolume(fluidVolumes[regionMajorIndex]);
							// Passes the old and new voxel type and volume to the flush info. The
							// new volume is the fluid volume converted by FluidToVoxelVolume.
							outFlushInfo.PerChunk[chunkInfoIndex].AddVoxelInfo(
									chunkMajorIndex,
									dst[chunkMajorIndex].Type,
									voxelVTypes[regionMajorIndex],
									dst[chunkMajorIndex].Volume,
									fluidForVoxels,
									0
								);
							dst[chunkMajorIndex].Set( voxelVTypes[regionMajorIndex], fluidForVoxels);

							regionMinMaxChangedY = true;
							regionMinMaxChangedX = true;
							// The bounds are region-local here. z is widened per cell, while y and
							// x are widened only for rows and slabs that had a change.
							min.z	= min.z > index.z ? index.z : min.z;
							max.z	= max.z < index.z ? index.z : max.z;
							changes++;
						}
						if (regionMinMaxChangedY)
						{
							min.y	= min.y > index.y ? index.y : min.y;
							max.y	= max.y < index.y ? index.y : max.y;
						}
					}
					if (regionMinMaxChangedX)
					{
						min.x	= min.x > index.x ? index.x : min.x;
						max.x	= max.x < index.x ? index.x : max.x;
					}
				}


				if( changes > 0 )
				{
					// A chunk that had no data keeps the temp array. Clearing the local makes the
					// next region allocate a fresh one, and stops the array from being freed at
					// the end.
					if (!FData.HasData(targetChunk.ChunkId))
					{
						FData.SetData(targetChunk.ChunkId, tempFluidVoxels);
						tempFluidVoxels = null;
					}

					if (!targetChunk.Block.Voxels.HasData(targetChunk.ChunkId))
					{
						targetChunk.Block.Voxels.SetData(targetChunk.ChunkId, tempVoxels);
						tempVoxels = null;
					}
					
					var change = new ChunkFluidChangeInfo()
					{
						Chunk			= targetChunk,
						ChangedFluids	= changedFluids,
						RegionMin	= min + region.ChunkBegin,
						RegionMax	= max + region.ChunkBegin,
					};
					outChanges.Add(change);
				}else
				{
					// No voxel info was added for this chunk, so outFlushInfo is asked to drop its
					// last chunk entry if it is empty.
					outFlushInfo.DeleteLastChunkInfoIfEmpty();
				}
			}

			// Temp arrays that no chunk kept are returned to their allocators.
			if (tempVoxels != null)
			{
				terrain.Voxels.GetAllocator().Free(tempVoxels);
			}

			if (tempFluidVoxels != null)
			{
				terrain.Voxels.GetCustomData<FluidBlockData>().GetAllocator().Free(tempFluidVoxels);
			}
		}
	}
}
