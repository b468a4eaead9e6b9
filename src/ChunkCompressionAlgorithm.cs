using UnityEngine;

/// <summary>
/// Explicit values, so reordering members leaves their numbers unchanged; keep them stable if the
/// number is stored.
/// </summary>
public enum ChunkCompressionAlgorithm
{
	// best for generic voxel data
	DefaultRle = 0,
	
	// best for data with few voxel types
	TypeIn7BitsRle = 1,
}
