using System.Runtime.InteropServices;

/// <summary>
/// Make it possible to access LocalVoxelCoord as separate bytes, or as a int.
/// Is used to compare coordinate and to use it as a key in a dictionary.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct LocalVoxelCoords {
	[FieldOffset(0)]
	public int packed;
	[FieldOffset(0)]
	public byte x;
	[FieldOffset(1)]
	public byte y;
	[FieldOffset(2)]
	public byte z;

	public LocalVoxelCoords(int x, int y, int z) {
		// Clearing the struct zeroes the fourth byte of packed, so equal coordinates always give
		// equal packed values.
		this = default(LocalVoxelCoords);
		// Each value keeps only its low byte, so 300 becomes 44. On a little-endian machine (1, 2,
		// 3) packs to 197121.
		this.x = (byte)x;
		this.y = (byte)y;
		this.z = (byte)z;
	}

	public LocalVoxelCoords(VectorI3 vector) {
		this = default(LocalVoxelCoords);
		this.x = (byte)vector.x;
		this.y = (byte)vector.y;
		this.z = (byte)vector.z;
	}

	public LocalVoxelCoords(int packed) {
		this = default(LocalVoxelCoords);
		this.packed = packed;
	}

	public static implicit operator VectorI3(LocalVoxelCoords other) {
		return new VectorI3(other.x, other.y, other.z);
	}
}
