/// <summary>
/// Voxel type ids with a fixed meaning in every palette: 0 is empty space.
/// </summary>
public enum CommonVoxel : byte
{
	Air = 0,
}
