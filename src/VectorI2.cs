/*
 * Integer pair that serves as a value-type key: Equals, == and != all compare x and y
 * component-wise, and GetHashCode gives equal pairs equal hashes. The read-only indexer maps 0 to
 * x and 1 to y.
 */
using System;

/// <summary>
/// Integer 2D vector: map block keys and integer ranges of the definitions.
/// </summary>
[Serializable]
public struct VectorI2 : IEquatable<VectorI2> {
	public int x;
	public int y;

	public VectorI2(int x, int y) {
		this.x = x;
		this.y = y;
	}

	public int this[int index] {
		get {
			switch (index) {
				case 0: return x;
				case 1: return y;
				// Any index other than 0 or 1 throws.
				default: throw new IndexOutOfRangeException("VectorI2 index " + index);
			}
		}
	}

	public override bool Equals(object obj) {
		return obj is VectorI2 && Equals((VectorI2)obj);
	}

	public bool Equals(VectorI2 other) {
		return x == other.x && y == other.y;
	}

	public override int GetHashCode() {
		// The products wrap on overflow in the default unchecked context instead of throwing.
		return (x * 73856093) ^ (y * 19349663);
	}

	public override string ToString() {
		return string.Format("({0}, {1})", x, y);
	}

	public static bool operator ==(VectorI2 a, VectorI2 b) {
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(VectorI2 a, VectorI2 b) {
		return a.x != b.x || a.y != b.y;
	}
}
