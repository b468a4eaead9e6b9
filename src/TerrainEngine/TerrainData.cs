namespace TerrainEngine
{
	/// <summary>
	/// Names of the voxel type ids that the terrain gizmos tell apart: 0 is an empty voxel and 1
	/// the plain solid type; the water type (2) and the rest are drawn as other.
	/// </summary>
	public static class TerrainData
	{
		public enum TypeId
		{
			Nothing = 0,
			Solid = 1
		}
	}
}
