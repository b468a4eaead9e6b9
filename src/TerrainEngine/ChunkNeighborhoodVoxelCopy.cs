/*
 * Splits a block made of one chunk plus a border of voxels from its neighbours into as many as 27
 * copy regions, one for each choice of previous, center or next chunk on each axis.
 * OverlappingBlock walks the three sections per axis and calls SetupRegion to fill one axis of a
 * shared region value before each copy is stored. Regions with a non-positive Size.size are then
 * dropped, and the array is trimmed.
 */
using System;

namespace TerrainEngine
{
	public struct ChunkNeighborhoodVoxelCopy
	{
		private enum Section
		{
			Prev,
			Center,
			Next
		}
		public VectorI3 Size;

		public VectorI3 ChunkOffset;

		public VectorI3 ChunkBegin;

		public VectorI3 DataBegin;

		public static ChunkNeighborhoodVoxelCopy[] OverlappingBlock(VectorI3 voxelsPerChunk, VectorI3 sizePrev, VectorI3 sizeNext, VectorI3 dstOffset)
		{
			ChunkNeighborhoodVoxelCopy[] regions = new ChunkNeighborhoodVoxelCopy[27];
			int index = 0;
			ChunkNeighborhoodVoxelCopy region = default(ChunkNeighborhoodVoxelCopy);
			Section sectionX = Section.Prev;
			while (sectionX <= Section.Next)
			{
				SetupRegion(ref region, 0, sectionX, voxelsPerChunk, sizePrev, sizeNext, dstOffset);
				Section sectionY = Section.Prev;
				while (sectionY <= Section.Next)
				{
					SetupRegion(ref region, 1, sectionY, voxelsPerChunk, sizePrev, sizeNext, dstOffset);
					Section sectionZ = Section.Prev;
					while (sectionZ <= Section.Next)
					{
						// region is a struct, so storing it copies the value, while the X and Y
						// axes set in the outer loops carry over into each inner iteration.
						SetupRegion(ref region, 2, sectionZ, voxelsPerChunk, sizePrev, sizeNext, dstOffset);
						regions[index++] = region;
						sectionZ++;
					}
					sectionY++;
				}
				sectionX++;
			}
			int count = regions.Length;
			index = 0;
			while (index < count)
			{
				if (regions[index].Size.size <= 0)
				{
					// The last live region takes the empty slot and index stays put, so the moved
					// region is checked too, and the result order is not kept.
					regions[index] = regions[count - 1];
					count--;
				}
				else
				{
					index++;
				}
			}
			if (count < regions.Length)
			{
				ChunkNeighborhoodVoxelCopy[] trimmed = new ChunkNeighborhoodVoxelCopy[count];
				Array.Copy(regions, trimmed, count);
				regions = trimmed;
			}
			return regions;
		}

		private static void SetupRegion(ref ChunkNeighborhoodVoxelCopy region, int coordinate, Section section, VectorI3 voxelsPerChunk, VectorI3 sizePrev, VectorI3 sizeNext, VectorI3 dstOffset)
		{
			region.ChunkOffset[coordinate] = ((section == Section.Prev) ? 0 : ((section == Section.Center) ? 1 : 2));
			// With 16 voxels per chunk, sizePrev 1 and sizeNext 2 on an axis, Prev reads from 15
			// and writes at 0 with size 1, Center reads from 0 and writes at 1 with size 16, and
			// Next reads from 0 and writes at 17 with size 2, with dstOffset added to each write
			// position.
			region.ChunkBegin[coordinate] = ((section == Section.Prev) ? (voxelsPerChunk[coordinate] - sizePrev[coordinate]) : 0);
			region.DataBegin[coordinate] = dstOffset[coordinate] + ((section == Section.Prev) ? 0 : ((section == Section.Center) ? sizePrev[coordinate] : (voxelsPerChunk[coordinate] + sizePrev[coordinate])));
			region.Size[coordinate] = ((section == Section.Prev) ? sizePrev[coordinate] : ((section == Section.Center) ? voxelsPerChunk[coordinate] : sizeNext[coordinate]));
		}
	}
}
