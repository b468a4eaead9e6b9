/*
 * Describes the run of triangles produced for one voxel. Two sets are equal when the packed
 * coordinates, first triangle offset, triangle count and palette type all match.
 */
using System;
using UnityEngine;

namespace TerrainEngine
{
	public struct VoxelTriangleSet : IEquatable<VoxelTriangleSet>
	{
		public short FirstTriangleIndexOffset;
		public byte PaletteVoxelType;
		public byte TriangleCount;
		public LocalVoxelCoords VoxelCoordinates;
		public bool Equals(VoxelTriangleSet other)
		{
			return other.VoxelCoordinates.packed == VoxelCoordinates.packed && FirstTriangleIndexOffset == other.FirstTriangleIndexOffset &&
				TriangleCount == other.TriangleCount && PaletteVoxelType == other.PaletteVoxelType;
		}
	}
}
