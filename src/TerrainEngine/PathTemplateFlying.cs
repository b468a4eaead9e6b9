/*
 * Plans paths through open space. A voxel can be entered only if no cell of the column from it up
 * VoxelHeight cells has volume of at least MinVolumeForPath. Init first moves Start and End into
 * an empty cell near them.
 */
using UnityEngine;

namespace TerrainEngine
{
    public class PathTemplateFlying : PathTemplate
    {
        public static readonly PathTemplateFlying Instance = new PathTemplateFlying();
        public static float MinVolumeForPath = 0.5f;

        /// <summary>
        /// Ten offsets: straight up, straight down and the 8 horizontal neighbors. No move changes
        /// height and horizontal position at once.
        /// </summary>
        public PathTemplateFlying() : base(new VectorI3[]
        {
            new VectorI3(0, 1, 0),
            new VectorI3(-1, 0, 1),
            new VectorI3(0, 0, 1),
            new VectorI3(1, 0, 1),
            new VectorI3(-1, 0, 0),
            new VectorI3(1, 0, 0),
            new VectorI3(-1, 0, -1),
            new VectorI3(0, 0, -1),
            new VectorI3(1, 0, -1),
            new VectorI3(0, -1, 0)
        })
        { }

        public override bool Init(PathFinder Info)
        {
            int i = 0;
            var found = false;

            found = false;
            // Looks for an empty cell near Start, upward first and then below. Example: from
            // Start.y = 10 it tests 10 and 11, then drops to 9 (12 - 3) and tests 9 and 8, and the
            // final check tests 7. If 7 is solid too, the request is rejected.
            for (i = 0; i < 2; i++) {
                if (Info.Terrain.HasVolume(Info.Start.x, Info.Start.y, Info.Start.z, MinVolumeForPath)) {
                    Info.Start.y++;
                }
                else {
                    found = true;
                    break;
                }
            }
            if (!found) {
                Info.Start.y -= 3;
                for (i = 0; i < 2; i++) {
                    if (Info.Terrain.HasVolume(Info.Start.x, Info.Start.y, Info.Start.z, MinVolumeForPath)) {
                        Info.Start.y--;
                    }
                    else {
                        found = true;
                        break;
                    }
                }
            }
            if (!found) {
                if (Info.Terrain.HasVolume(Info.Start.x, Info.Start.y, Info.Start.z, MinVolumeForPath)) {
                    return false;
                }
            }

            found = false;
            // Same search around End: up, then down, then a final check.
            for (i = 0; i < 2; i++) {
                if (Info.Terrain.HasVolume(Info.End.x, Info.End.y, Info.End.z, MinVolumeForPath)) {
                    Info.End.y++;
                }
                else {
                    found = true;
                    break;
                }
            }
            if (!found) {
                Info.End.y -= 3;
                for (i = 0; i < 2; i++) {
                    if (Info.Terrain.HasVolume(Info.End.x, Info.End.y, Info.End.z, MinVolumeForPath)) {
                        Info.End.y--;
                    }
                    else {
                        found = true;
                        break;
                    }
                }
            }
            if (!found && Info.Terrain.HasVolume(Info.End.x ,Info.End.y, Info.End.z, MinVolumeForPath)) {
                return false;
            }

            return true;
        }

        public override bool IsValid(PathFinder Info, int px, int py, int pz, int Dx, int Dy, int Dz, int VoxelHeight, ref float Difficulty)
        {
            // Direction and Difficulty are ignored; each cell of the column must have no volume.
            for (; VoxelHeight > 0; VoxelHeight--)
            {
                if (Info.Terrain.HasVolume(px, py + VoxelHeight - 1, pz, MinVolumeForPath)) {
                    return false;
                }
            }

            return true;
        }
    }
}
