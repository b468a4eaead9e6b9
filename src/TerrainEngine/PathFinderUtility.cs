/*
 * Maps a PathTypes value to one shared template instance and acquires a PathFinder with it.
 * FLUID_PATH and FLYING_PATH get their own templates, and any other value falls back to ground.
 * pathVoxelLimit defaults to 5000 closed nodes.
 */
namespace TerrainEngine
{
    public static class PathFinderUtility
    {
        public static PathFinder AcquireType(
            TerrainBlock Terrain,
            VectorI3 WorldVoxelStart,
            VectorI3 WorldVoxelEnd,
            PathTypes PathType,
            int VoxelHeight,
            int pathVoxelLimit = 5000)
        {
            PathTemplate pathy = null;
            switch (PathType)
            {
                case PathTypes.FLUID_PATH:
                    pathy = PathTemplateFluid.Instance;
                    break;
                case PathTypes.FLYING_PATH:
                    pathy = PathTemplateFlying.Instance;
                    break;
                default:
                    pathy = PathTemplateGround.Instance;
                    break;
            }
            return PathFinder.Acquire(Terrain, WorldVoxelStart, WorldVoxelEnd, pathy, VoxelHeight, pathVoxelLimit);
        }
    }
}
