/*
 * Fills a 128 by 128 grid of voxel columns in a terrain block from cached biome heights. Each
 * column gets bottom-layer voxels up to where the top layer begins, then top-layer voxels up to
 * the surface. The constructor builds a table once that maps biotope ids to packed voxel ids and
 * top-layer depth. Generate reads the block's cached heights and main biotopes and hands them to
 * the column fill.
 */
using System.Linq;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
	public sealed class ApplyYlandHeightmapGenerationStep
	{
		private readonly PackedBiotopeVoxelInfo[] _biotopeIdToVoxelInfo;

		public ApplyYlandHeightmapGenerationStep(YlandSettings settings)
		{
			var db = settings.DB;
			var seaBiotope = db.GetBiomeArea(settings.mBiomeAreaID).SeaBiotope;
			// Enumerable.Max throws on an empty biotope list. The table has maxId + 1 slots, so
			// any biotope id indexes it directly.
			var maxBiotopeId = db.Biotopes.Select(x => x.ID.m_Id).Max();
			_biotopeIdToVoxelInfo = new PackedBiotopeVoxelInfo[maxBiotopeId + 1];
			var emptyBiotopeVoxelInfo = CreateBiotopeVoxelInfo(seaBiotope);
			// Pre-filling with the sea biotope makes any unused id in the range resolve to sea.
			ArrayUtility.Fill(_biotopeIdToVoxelInfo, emptyBiotopeVoxelInfo);
			foreach (var biotope in db.Biotopes)
			{
				_biotopeIdToVoxelInfo[biotope.ID.m_Id] = CreateBiotopeVoxelInfo(biotope);
			}
		}

		private static PackedBiotopeVoxelInfo CreateBiotopeVoxelInfo(Biotope biotope)
		{
			// The checked casts throw OverflowException if a layer id does not fit in a byte or
			// the depth does not fit in a short.
			return new PackedBiotopeVoxelInfo
			{
				BottomLayerVoxelId = checked((byte)biotope.BottomLayer.ID),
				TopLayerVoxelId = checked((byte)biotope.TopLayer.ID.m_Id),
				TopLayerDepth = checked((short)biotope.TopLayerDepth)
			};
		}

		private struct PackedBiotopeVoxelInfo
		{
			public short TopLayerDepth;
			public byte TopLayerVoxelId;
			public byte BottomLayerVoxelId;
		}

		public void Generate(WorldBlockGenerationContext context, TaskThread thread, ref int cancel)
		{
			var data = context.Block.GetCachedBiomeData(true, thread);
			Generate_SetHeightmapData(context.Block, _biotopeIdToVoxelInfo, data.MainBiotopes, data.Heights);
		}

		private static void SetBlockDataColumn(TerrainDatas Block, int x, int y, int z, 
											   int chunkX, int chunkZ, int yEnd, 
											   float density, byte vtype)
		{
			var information = Block.Information;
			var chunkAddOffsetUp = Block.ChunkDataOffsetUp;
			while (y < yEnd)
			{
				var chunkY = y / information.VoxelPerChunkY;
				var chunkPos = new VectorI3(chunkX, chunkY, chunkZ);
				var index = TerrainDatas.GetChunkDataIndex(chunkPos, information.ChunksPerBlock);

				var data = Block.GetChunkDataOrAllocate(index);
				var pos = new VectorI3(x, y, z) - chunkPos * information.VoxelsPerChunk;
				var address = TerrainDatas.CoordToAddress(pos, information.VoxelsPerChunk);

				// Each run stops at the top of the current chunk. With 16 voxels per chunk, y 10
				// to 40 writes y 10 to 15 in chunk 0, 16 to 31 in chunk 1 and 32 to 39 in chunk 2.
				var chunkTop = Mathf.Min(yEnd, (1 + chunkY) * information.VoxelPerChunkY);
				while (y < chunkTop)
				{
					// Density drops by one per voxel going up and is capped at 2. Deep voxels
					// therefore store 255, and a surface voxel with density 0.4 stores 51.
					data[address] = new ByteData(vtype, (byte)((127.5f) * ((density > 2) ? 2.0f : density)));
					address += chunkAddOffsetUp; ++y; --density;
				}
			}
		}

		private static void Generate_SetHeightmapData(TerrainDatas block, PackedBiotopeVoxelInfo[] biotopeIdToVoxelInfo, int[] biotopes, float[] heights)
		{
			var size = 128;
			int index = 0;
			for (int x = 0; x < size; ++x)
			{
				// Chunk column indices are x >> 4 and z >> 4, which means 16 columns per chunk.
				var chunkX = (x >> 4);
				for (int z = 0; z < size; ++z)
				{
					var chunkZ = (z >> 4);
					// The index advances with z fastest, so heights and biotopes are read as 128
					// entries per x row.
					var height = heights[index];

					var biotopeInfo = biotopeIdToVoxelInfo[biotopes[index]];

					int y = 0;
					// The top layer begins TopLayerDepth below the surface. For height 70,
					// WorldVoxel.y 64 and depth 3: topStart is 3 and bottomEnd is 6, so the bottom
					// layer fills y 0 to 2 and the top layer fills y 3 to 5.
					var boundaryTopLayerStart = Mathf.CeilToInt(height - block.WorldVoxel.y + -biotopeInfo.TopLayerDepth);
					float ydencity = -block.WorldVoxel.y + height;
					var boundaryBottomLayerEnd = Mathf.CeilToInt(ydencity);
					var boundary = Mathf.Clamp(Mathf.Min(boundaryTopLayerStart, boundaryBottomLayerEnd), 0, block.VoxelCountY);

					SetBlockDataColumn(block, x, y, z, chunkX, chunkZ, boundary, ydencity, biotopeInfo.BottomLayerVoxelId);
					y = boundary;
					// The density is recomputed at the new y so the top layer continues the same
					// gradient.
					ydencity = -block.WorldVoxel.y - y + height;
					boundary = Mathf.Clamp(boundaryBottomLayerEnd, 0, block.VoxelCountY);
	                SetBlockDataColumn(block, x, y, z, chunkX, chunkZ, boundary, ydencity, biotopeInfo.TopLayerVoxelId);
					++index;
				}
			}
		}
	}
}
