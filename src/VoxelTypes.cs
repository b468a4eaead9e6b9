using System;

/// <summary>
/// Special types used internally. The special types are expected to have a
/// low ID.
/// </summary>
[System.Serializable]
public enum VoxelTypes : byte {
	/// <summary>
	/// Implicit values 0 to 2, matching the low IDs expected above.
	/// </summary>
	OPAQUE,
	TRANSLUCENT,
	FLUID
}
