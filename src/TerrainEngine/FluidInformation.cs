/*
 * Serializable per-fluid settings: voxel ID, mesh attribute flags, name, index and viscosity,
 * which defaults to 4.
 */
namespace TerrainEngine
{
    [System.Serializable]
    public class FluidInformation
    {
        public int VoxelID;
        public bool GenerateUV;
        public bool GenerateNormals;
        public bool GenerateTangents;

        public string FluidName;
        public int FluidIndex;
        public int Viscosity = 4;

    }
}
