/*
 * Plans walking paths. A voxel can be entered when its column is empty and there is solid footing
 * below. Init first settles Start and End onto a floor. IsValid adds difficulty beside walls and
 * rejects steep climbs and moves with no floor on either side.
 */
using UnityEngine;
using ylands;

namespace TerrainEngine
{
    /// <summary>
    /// Solid means the terrain has volume of at least MinVolumeForPath, or CCollisionStructure
    /// reports a full voxel. One overload passes a voxel type to ignore to HasVolume.
    /// </summary>
    public class PathTemplateGround : PathTemplate
    {
        public static readonly PathTemplateGround Instance = new PathTemplateGround();
        public static float MinVolumeForPath = 0.7f;

        public PathTemplateGround() : base(new VectorI3[]
        {
            new VectorI3(-1, 1, 1),
            new VectorI3(0, 1, 1),
            new VectorI3(1, 1, 1),
            new VectorI3(-1, 1, 0),
            new VectorI3(1, 1, 0),
            new VectorI3(-1, 1, -1),
            new VectorI3(0, 1, -1),
            new VectorI3(1, 1, -1),
            new VectorI3(-1, 0, 1),
            new VectorI3(0, 0, 1),
            new VectorI3(1, 0, 1),
            new VectorI3(-1, 0, 0),
            new VectorI3(1, 0, 0),
            new VectorI3(-1, 0, -1),
            new VectorI3(0, 0, -1),
            new VectorI3(1, 0, -1),
            new VectorI3(-1, -1, 1),
            new VectorI3(0, -1, 1),
            new VectorI3(1, -1, 1),
            new VectorI3(-1, -1, 0),
            new VectorI3(1, -1, 0),
            new VectorI3(-1, -1, -1),
            new VectorI3(0, -1, -1),
            new VectorI3(1, -1, -1)
        })
        { }

        bool IsFull(TerrainBlock terrain, int voxelX, int voxelY, int voxelZ, VoxelTypes TypeToIgnore)
        {
            return terrain.HasVolume(voxelX, voxelY, voxelZ, MinVolumeForPath, TypeToIgnore) ||
                   CCollisionStructure.Instance.IsFullVoxel(terrain.Coordinates, voxelX, voxelY, voxelZ);
        }

        bool IsFull(TerrainBlock terrain, int voxelX, int voxelY, int voxelZ)
        {
            return terrain.HasVolume(voxelX, voxelY, voxelZ, MinVolumeForPath) ||
                   CCollisionStructure.Instance.IsFullVoxel(terrain.Coordinates, voxelX, voxelY, voxelZ);
        }

        bool IsFull(TerrainBlock terrain, VectorI3 voxel)
        {
            return terrain.HasVolume(voxel.x, voxel.y, voxel.z, MinVolumeForPath) ||
                   CCollisionStructure.Instance.IsFullVoxel(terrain.Coordinates, voxel);
        }

        public override bool Init(PathFinder Info)
        {
            int i = 0;
            var found = false;
            var isFull = false;
            var isFullBelow = false;
            /////////////////
            // Start
            /////////////////
            found = false;
            // Up to four steps toward an empty cell above a full one: it moves down when both are
            // empty and up when the cell itself is full. Example: Start.y = 10, with 10 and 9
            // empty and 8 full, moves to 9 and stops there.
            for (i = 0; i < 4; i++)
            {
                isFull = IsFull(Info.Terrain, Info.Start);

                isFullBelow = IsFull(Info.Terrain, Info.Start.x, Info.Start.y - 1, Info.Start.z);

                if (!isFull && isFullBelow)
                {
                    found = true;
                    break;
                }
                else if (!isFull && !isFullBelow)
                {
                    Info.Start.y--;
                }
                else if (isFull && isFullBelow)
                {
                    Info.Start.y += 1;
                }
                else if (isFull && !isFullBelow)
                {
                    Info.Start.y += 1;
                }
            }

            if (!found)
            {
                // After four steps it rejects the request unless the final position is empty with
                // solid below.
                if (IsFull(Info.Terrain, Info.Start) || !IsFull(Info.Terrain, Info.Start.x, Info.Start.y - 1, Info.Start.z))
                {
                    return false;
                }
            }

            /////////////////
            // End
            /////////////////
            found = false;
            for (i = 0; i < 4; i++)
            {
                isFull = IsFull(Info.Terrain, Info.End);

                isFullBelow = IsFull(Info.Terrain, Info.End.x, Info.End.y - 1, Info.End.z);

                if (!isFull && isFullBelow)
                {
                    found = true;
                    break;
                }
                else if (!isFull && !isFullBelow)
                {
                    Info.End.y--;
                }
                else if (isFull && isFullBelow)
                {
                    Info.End.y += 1;
                }
                else if (isFull && !isFullBelow)
                {
                    Info.End.y += 1;
                }
            }

            // Because && binds first, the check for solid below runs even when found is true; a
            // found position already passed it.
            if (!found && IsFull(Info.Terrain, Info.End) || !IsFull(Info.Terrain, Info.End.x, Info.End.y - 1, Info.End.z))
            {
                return false;
            }

            return true;
        }

        public override bool IsValid(PathFinder Info, int px, int py, int pz, int Dx, int Dy, int Dz, int VoxelHeight, ref float Difficulty)
        {
            // Each column cell must be empty. A z move with a solid side in x, or an x move with a
            // solid side in z, adds 1 per cell, so a diagonal of height 2 between walls can gain
            // 4.
            for (; VoxelHeight > 0; VoxelHeight--)
            {
                //check for solids
                if (IsFull(Info.Terrain, px, py + VoxelHeight - 1, pz))
                {
                    return false;
                }

                //stray paths?
                if (Dz != 0)
                {
                    if (IsFull(Info.Terrain, px - 1, py + VoxelHeight - 1, pz) ||
                        IsFull(Info.Terrain, px + 1, py + VoxelHeight - 1, pz))
                    {
                        Difficulty += 1.0f;
                    }
                }

                if (Dx != 0)
                {
                    if (IsFull(Info.Terrain, px, py + VoxelHeight - 1, pz - 1) ||
                        IsFull(Info.Terrain, px, py + VoxelHeight - 1, pz + 1))
                    {
                        Difficulty += 1.0f;
                    }
                }
            }

            //steep inclines
            if (Dy == 1)
            {
                // For upward steps, sums GetFloat at py-2 through py for the cells ahead, at and
                // behind the target. The step is rejected if the target exceeds the cell behind by
                // more than 1.0, or the cell ahead exceeds the target by more than 2.5.
                float averageHeightPos = 0;
                float averageHeight = 0;
                float averageHeightNeg = 0;

                for (var d = -2; d <= 0; d++)
                {
                    averageHeightPos += Info.Terrain.GetFloat(px + Dx, py + d, pz + Dz);
                    averageHeight += Info.Terrain.GetFloat(px, py + d, pz);
                    averageHeightNeg += Info.Terrain.GetFloat(px - Dx, py + d, pz - Dz);
                }

                if (averageHeight - averageHeightNeg > 1.0f || averageHeightPos - averageHeight > 2.5f)
                {
                    return false;
                }
            }

            // The voxel below needs solid footing, tested with FLUID passed to HasVolume as the
            // type to ignore.
            if (!IsFull(Info.Terrain, px, py - 1, pz, VoxelTypes.FLUID))
            {
                return false;
            }
            // Moves with a z part, diagonals included, also need a full cell below on at least one
            // x side. Pure x moves need one on a z side. Zero steps, as used when checking End,
            // skip this.
            if (Dz != 0)
            {
                return IsFull(Info.Terrain, px - 1, py - 1, pz) || IsFull(Info.Terrain, px + 1, py - 1, pz);
            }
            else if (Dx != 0)
            {
                return IsFull(Info.Terrain, px, py - 1, pz - 1) || IsFull(Info.Terrain, px, py - 1, pz + 1);
            }
            return true;
        }
    }
}
