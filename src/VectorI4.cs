using System;

/// <summary>
/// Integer 4D vector.
/// </summary>
[Serializable]
public struct VectorI4 {
	public int x;
	public int y;
	public int z;
	public int w;
}
