using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Where the terrain's surface lies around a voxel. The meshed surface passes between a full
    /// voxel and an empty one where the volume crosses TerrainMarchingCubes.isolevel, so heights
    /// are interpolated between the two voxel positions as the mesh is.
    /// </summary>
    public static class TerrainSurfaceUtility
    {
        public struct Info
        {
            public bool IsFull;
        }

        /// <summary>
        /// A voxel is full when it has a type that is not fluid and at least the iso volume.
        /// </summary>
        public static Info GetInfo(ByteData voxel, VoxelTypes[] vTypeToVoxelType)
        {
            return new Info
            {
                IsFull = voxel.Type != 0 && voxel.Volume >= TerrainMarchingCubes.kIsoLevelByte && vTypeToVoxelType[voxel.Type] != VoxelTypes.FLUID
            };
        }

        public static Vector3 GetWorldPosition(TerrainBlock block, VectorI3 voxel, bool onlyTopSurface = false)
        {
            return GetWorldPosition(block, voxel.x, voxel.y, voxel.z, onlyTopSurface);
        }

        /// <summary>
        /// The voxel's position with its height moved onto the surface: the top surface above a
        /// full voxel, or the surface just below an empty one. With onlyTopSurface an empty voxel
        /// gives its plain position.
        /// </summary>
        public static Vector3 GetWorldPosition(TerrainBlock block, int x, int y, int z, bool onlyTopSurface = false)
        {
            Vector3 position = block.Information.GetVoxelWorldPosition(block.Coordinates, x, y, z);
            float volume = block.GetFloat(x, y, z);
            if (volume >= TerrainMarchingCubes.isolevel)
            {
                position.y = SurfaceHeight(block, x, y, z, volume, block.GetFloat(x, y + 1, z));
            }
            else if (!onlyTopSurface)
            {
                float below = block.GetFloat(x, y - 1, z);
                if (below >= TerrainMarchingCubes.isolevel)
                {
                    position.y = SurfaceHeight(block, x, y - 1, z, below, volume);
                }
            }
            return position;
        }

        /// <summary>
        /// The top of the solid column at the voxel. With autoAlignToGround the search first goes
        /// down through empty voxels to the ground and up through full ones to the top; without
        /// it the given voxel is taken as the top one.
        /// </summary>
        public static Vector3 GetTopWorldPosition(TerrainBlock block, int x, int y, int z, bool autoAlignToGround)
        {
            if (autoAlignToGround)
            {
                int limit = block.Information.VoxelCountY;
                for (int i = 0; i < limit && block.GetFloat(x, y, z) < TerrainMarchingCubes.isolevel; i++)
                {
                    y--;
                }
                for (int i = 0; i < limit && block.GetFloat(x, y + 1, z) >= TerrainMarchingCubes.isolevel; i++)
                {
                    y++;
                }
            }
            Vector3 position = block.Information.GetVoxelWorldPosition(block.Coordinates, x, y, z);
            position.y = SurfaceHeight(block, x, y, z, block.GetFloat(x, y, z), block.GetFloat(x, y + 1, z));
            return position;
        }

        public static Vector3 GetHeight(TerrainBlock block, Vector3 position)
        {
            Vector3 normal;
            return GetHeight(block, position, out normal);
        }

        /// <summary>
        /// The ground at or below the position, at the position's x and z, with the surface normal
        /// there.
        /// </summary>
        public static Vector3 GetHeight(TerrainBlock block, Vector3 position, out Vector3 normal)
        {
            VectorI3 voxel = block.GetVoxelFromWorldPosition(position);
            Vector3 top = GetTopWorldPosition(block, voxel.x, voxel.y, voxel.z, true);
            VectorI3 ground = block.GetVoxelFromWorldPosition(top);
            normal = GetNormal(block, ground.x, ground.y, ground.z);
            return new Vector3(position.x, top.y, position.z);
        }

        /// <summary>
        /// Splits offsets of 0 to 0.5 voxel into the quarter-voxel quadrant they fall in (bit 0:
        /// x past a quarter, bit 1: z past a quarter) and the place inside it, 0 to 1.
        /// </summary>
        public static int SelectQuadrant(ref float x, ref float z)
        {
            int quad = (x >= 0.25f ? 1 : 0) | (z >= 0.25f ? 2 : 0);
            x = (x - (quad & 1) * 0.25f) * 4f;
            z = (z - (quad >> 1) * 0.25f) * 4f;
            return quad;
        }

        /// <summary>
        /// The surface height at a point inside the voxel's cell given by SelectQuadrant, blended
        /// from the surfaces of the four voxel columns around it, each searched within range voxels
        /// of y: the ground (the top of a full run) or, for bottom, the ceiling (the bottom of a
        /// full run). False when a column has no surface within range.
        /// </summary>
        public static bool FindSurface(TerrainBlock block, int x, int y, int z, int quad, float fx, float fz, out float height, out Vector3 normal, bool bottom, int range)
        {
            float ox = ((quad & 1) + fx) * 0.25f;
            float oz = ((quad >> 1) + fz) * 0.25f;
            float h00, h10, h01, h11;
            height = 0f;
            normal = bottom ? Vector3.down : Vector3.up;
            if (!ColumnSurface(block, x, y, z, bottom, range, out h00) || !ColumnSurface(block, x + 1, y, z, bottom, range, out h10) ||
                !ColumnSurface(block, x, y, z + 1, bottom, range, out h01) || !ColumnSurface(block, x + 1, y, z + 1, bottom, range, out h11))
            {
                return false;
            }
            float scale = block.Information.Scale;
            float dx = Mathf.Lerp(h10 - h00, h11 - h01, oz);
            float dz = Mathf.Lerp(h01 - h00, h11 - h10, ox);
            height = block.WorldPosition.y + Mathf.Lerp(Mathf.Lerp(h00, h10, ox), Mathf.Lerp(h01, h11, ox), oz) * scale;
            normal = new Vector3(-dx, 1f, -dz).normalized;
            if (bottom)
            {
                normal = -normal;
            }
            return true;
        }

        static bool ColumnSurface(TerrainBlock block, int x, int y, int z, bool bottom, int range, out float localHeight)
        {
            for (int i = y - range; i <= y + range; i++)
            {
                float lower = block.GetFloat(x, i, z);
                float upper = block.GetFloat(x, i + 1, z);
                if (bottom ? (lower < TerrainMarchingCubes.isolevel && upper >= TerrainMarchingCubes.isolevel)
                           : (lower >= TerrainMarchingCubes.isolevel && upper < TerrainMarchingCubes.isolevel))
                {
                    localHeight = i + (TerrainMarchingCubes.isolevel - lower) / (upper - lower);
                    return true;
                }
            }
            localHeight = 0f;
            return false;
        }

        /// <summary>
        /// World height of the surface between a voxel and the one above it.
        /// </summary>
        static float SurfaceHeight(TerrainBlock block, int x, int y, int z, float volume, float volumeAbove)
        {
            float t = volume == volumeAbove ? 0f : Mathf.Clamp01((TerrainMarchingCubes.isolevel - volume) / (volumeAbove - volume));
            return block.WorldPosition.y + (y + t) * block.Information.Scale;
        }

        /// <summary>
        /// Points from full voxels to empty ones: the negated volume gradient.
        /// </summary>
        static Vector3 GetNormal(TerrainBlock block, int x, int y, int z)
        {
            Vector3 gradient = new Vector3(
                block.GetFloat(x + 1, y, z) - block.GetFloat(x - 1, y, z),
                block.GetFloat(x, y + 1, z) - block.GetFloat(x, y - 1, z),
                block.GetFloat(x, y, z + 1) - block.GetFloat(x, y, z - 1));
            return gradient.sqrMagnitude > 0f ? -gradient.normalized : Vector3.up;
        }
    }
}
