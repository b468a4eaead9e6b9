/*
 * Base for path rules. Surrounding lists the neighbor offsets that Find expands. Init and IsValid
 * return false unless overridden, so a template that keeps them rejects every request.
 */
using UnityEngine;

namespace TerrainEngine
{
    public abstract class PathTemplate
    {
        public VectorI3[] Surrounding;
        public PathTemplate(VectorI3[] Surrounding)
        {
            this.Surrounding = Surrounding;
        }

        public virtual bool IsValid(
            PathFinder Info,
            int px,
            int py,
            int pz,
            int Dx,
            int Dy,
            int Dz,
            int VoxelHeight,
            ref float Difficulty)
        {
            return false;
        }

        public virtual bool Init(PathFinder Info)
        {
            return false;
        }
    }
}
