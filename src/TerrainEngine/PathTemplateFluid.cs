/*
 * Plans paths through fluid. A voxel can be entered only if every cell of the column from it up
 * VoxelHeight cells holds fluid of at least MinVolumeForPath. Init first lifts Start and End onto
 * fluid.
 */
using UnityEngine;

namespace TerrainEngine
{
    public class PathTemplateFluid : PathTemplate
    {
        public static readonly PathTemplateFluid Instance = new PathTemplateFluid();
        public static float MinVolumeForPath = 0.5f;

        /// <summary>
        /// The 24 offsets are all 26 neighbors except straight up and straight down, so vertical
        /// movement is always diagonal.
        /// </summary>
        public PathTemplateFluid() : base(new VectorI3[]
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
            new VectorI3(1, -1, -1),
        })
        { }

        public override bool Init(PathFinder Info)
        {
            int i = 0;
            var found = false;

            found = false;
            // Raises Start until a fluid cell is found, testing at most y through y+3. Example:
            // Start.y = 10 with fluid at 13 fails at 10, 11 and 12, and the final check below
            // accepts 13.
            for (i = 0; i < 3; i++) {
                if (!Info.Terrain.HasFluid(Info.Start.x, Info.Start.y, Info.Start.z, MinVolumeForPath)) {
                    Info.Start.y++;
                }
                else {
                    found = true;
                    break;
                }
            }
            if (!found) {
                if (!Info.Terrain.HasFluid(Info.Start.x, Info.Start.y, Info.Start.z, MinVolumeForPath)) {
                    return false;
                }
            }

            found = false;
            // Same search for End; a failure here rejects the request.
            for (i = 0; i < 3; i++) {
                if (!Info.Terrain.HasFluid(Info.End.x, Info.End.y, Info.End.z, MinVolumeForPath)) {
                    Info.End.y++;
                }
                else {
                    found = true;
                    break;
                }
            }
            if (!found) {
                if (!Info.Terrain.HasFluid(Info.End.x, Info.End.y, Info.End.z, MinVolumeForPath)) {
                    return false;
                }
            }

            return true;
        }

        public override bool IsValid(PathFinder Info, int px, int py, int pz, int Dx, int Dy, int Dz, int VoxelHeight, ref float Difficulty)
        {
            // Direction and Difficulty are ignored; only fluid in each cell of the column counts.
            for (; VoxelHeight > 0; VoxelHeight--)
            {
                if (!Info.Terrain.HasFluid(px, py + VoxelHeight - 1, pz, MinVolumeForPath)) {
                    return false;
                }
            }

            return true;
        }
    }
}
