/*
 * Integer triple for voxel, chunk and block coordinates, with value equality, hashing and
 * arithmetic. Operators between two VectorI3s work component-wise and stay integer, while those
 * taking a float or Vector3 return a Vector3. Equality and the hash cover all three components, so
 * the type works as a dictionary key.
 */
using System;
using UnityEngine;

/// <summary>
/// Integer 3D vector: voxel, chunk and block coordinates.
/// </summary>
[Serializable]
public struct VectorI3 : IEquatable<VectorI3> {
	public int x;
	public int y;
	public int z;

	public static readonly VectorI3 zero = new VectorI3(0, 0, 0);
	public static readonly VectorI3 one = new VectorI3(1, 1, 1);

	public VectorI3(int x, int y, int z) {
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public VectorI3(int value) {
		x = y = z = value;
	}

	/// <summary>
	/// Index 0, 1 and 2 read or write x, y and z; any other index throws on both get and set.
	/// </summary>
	public int this[int index] {
		get {
			switch (index) {
				case 0: return x;
				case 1: return y;
				case 2: return z;
				default: throw new IndexOutOfRangeException("VectorI3 index " + index);
			}
		}
		set {
			switch (index) {
				case 0: x = value; break;
				case 1: y = value; break;
				case 2: z = value; break;
				default: throw new IndexOutOfRangeException("VectorI3 index " + index);
			}
		}
	}

	/// <summary>
	/// The number of cells of a box this size: x * y * z.
	/// </summary>
	public int size {
		// A zero component gives 0, and one negative component gives a negative count.
		get { return x * y * z; }
	}

	public Vector3 ToVector3() {
		return new Vector3(x, y, z);
	}

	/// <summary> Straight-line distance. </summary>
	public float GetDistance(VectorI3 other) {
		float dx = x - other.x, dy = y - other.y, dz = z - other.z;
		return Mathf.Sqrt(dx * dx + dy * dy + dz * dz);
	}

	/// <summary>
	/// Length of the shortest voxel path without obstacles, where a straight step costs 1, a step along two axes sqrt(2)
	/// and a full diagonal sqrt(3).
	/// </summary>
	public float GetPathDistance(VectorI3 other) {
		int a = Math.Abs(x - other.x), b = Math.Abs(y - other.y), c = Math.Abs(z - other.z);
		int max = Math.Max(a, Math.Max(b, c));
		int min = Math.Min(a, Math.Min(b, c));
		// The sum minus the largest and smallest difference leaves the middle one, even when two
		// are equal.
		int mid = a + b + c - max - min;
		// Steps run diagonally on all three axes min times, on two axes (mid - min) times, then
		// straight (max - mid) times; differences (3, 1, 2) give 1.7320508 + 1.4142135 + 1, about
		// 4.146.
		return min * 1.7320508f + (mid - min) * 1.4142135f + (max - mid);
	}

	public override bool Equals(object obj) {
		return obj is VectorI3 && Equals((VectorI3)obj);
	}

	public bool Equals(VectorI3 other) {
		return x == other.x && y == other.y && z == other.z;
	}

	public override int GetHashCode() {
		// Each component is scaled by its own constant before the XOR, so swapped components such
		// as (1, 2, 0) and (2, 1, 0) hash apart; the products wrap on overflow.
		return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
	}

	public override string ToString() {
		return string.Format("({0}, {1}, {2})", x, y, z);
	}

	public static bool operator ==(VectorI3 a, VectorI3 b) {
		return a.x == b.x && a.y == b.y && a.z == b.z;
	}

	public static bool operator !=(VectorI3 a, VectorI3 b) {
		return a.x != b.x || a.y != b.y || a.z != b.z;
	}

	public static VectorI3 operator +(VectorI3 a, VectorI3 b) {
		return new VectorI3(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	public static VectorI3 operator -(VectorI3 a, VectorI3 b) {
		return new VectorI3(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	public static VectorI3 operator -(VectorI3 a) {
		return new VectorI3(-a.x, -a.y, -a.z);
	}

	public static VectorI3 operator *(VectorI3 a, VectorI3 b) {
		return new VectorI3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

	public static VectorI3 operator *(VectorI3 a, int b) {
		return new VectorI3(a.x * b, a.y * b, a.z * b);
	}

	public static VectorI3 operator *(int a, VectorI3 b) {
		return new VectorI3(a * b.x, a * b.y, a * b.z);
	}

	public static Vector3 operator *(VectorI3 a, float b) {
		return new Vector3(a.x * b, a.y * b, a.z * b);
	}

	public static Vector3 operator *(VectorI3 a, Vector3 b) {
		return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

	public static Vector3 operator *(Vector3 a, VectorI3 b) {
		return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

	public static Vector3 operator +(VectorI3 a, Vector3 b) {
		return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	/// <summary>
	/// This is float division: a zero divisor yields infinities or NaN rather than an exception.
	/// </summary>
	public static Vector3 operator /(VectorI3 a, float b) {
		return new Vector3(a.x / b, a.y / b, a.z / b);
	}

	/// <summary>
	/// Integer % keeps the dividend's sign, so (-1) % 16 is -1, not 15; a zero component throws
	/// DivideByZeroException.
	/// </summary>
	public static VectorI3 operator %(VectorI3 a, VectorI3 b) {
		return new VectorI3(a.x % b.x, a.y % b.y, a.z % b.z);
	}

	/// <summary>
	/// Integer division truncates toward zero, so (-1, 17, 0) / (16, 16, 16) gives (0, 1, 0)
	/// instead of flooring -1 to -1.
	/// </summary>
	public static VectorI3 operator /(VectorI3 a, VectorI3 b) {
		return new VectorI3(a.x / b.x, a.y / b.y, a.z / b.z);
	}

	public static VectorI3 operator /(VectorI3 a, int b) {
		return new VectorI3(a.x / b, a.y / b, a.z / b);
	}

	public static explicit operator Vector3(VectorI3 v) {
		return new Vector3(v.x, v.y, v.z);
	}
}
