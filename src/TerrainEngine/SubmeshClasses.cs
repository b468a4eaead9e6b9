namespace TerrainEngine
{
    /// <summary>
    /// Indices into VoxelPalette.SubmeshClassToMaterial: WorldEngineStarter puts the terrain's
    /// shared material in class 1.
    /// </summary>
    public enum SubmeshClasses
    {
        Terrain = 1,
    }
}
