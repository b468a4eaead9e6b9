using UnityEngine;

/// <summary>
/// Vector and bounds math the engine does not offer.
/// </summary>
public static class VectorUtil
{
	/// <summary> Distance on the horizontal (x, z) plane. </summary>
	public static float FlatDistance(this Vector3 a, Vector3 b)
	{
		return Mathf.Sqrt(FlatDistanceSqr(a, b));
	}

	/// <summary> Length on the horizontal (x, z) plane. </summary>
	public static float FlatMagnitude(this Vector3 v)
	{
		return Mathf.Sqrt(v.x * v.x + v.z * v.z);
	}

	/// <summary> Each component rounded to the given number of decimals. </summary>
	public static Vector3 Round(this Vector3 v, int decimals)
	{
		return new Vector3((float)System.Math.Round(v.x, decimals), (float)System.Math.Round(v.y, decimals), (float)System.Math.Round(v.z, decimals));
	}

	public static float FlatDistanceSqr(Vector3 a, Vector3 b)
	{
		float dx = a.x - b.x, dz = a.z - b.z;
		return dx * dx + dz * dz;
	}

	/// <summary>
	/// Distance in a space squeezed vertically by heightRatio: the distance to a point of a shape whose height is
	/// heightRatio times its width.
	/// </summary>
	public static float DeformedDistance(Vector3 a, Vector3 b, float heightRatio)
	{
		float dx = a.x - b.x, dy = (a.y - b.y) / heightRatio, dz = a.z - b.z;
		return Mathf.Sqrt(dx * dx + dy * dy + dz * dz);
	}

	/// <summary> True when every angle is a multiple of 90 degrees. </summary>
	public static bool IsAARotation(Vector3 eulerAngles)
	{
		return IsRightAngle(eulerAngles.x) && IsRightAngle(eulerAngles.y) && IsRightAngle(eulerAngles.z);
	}

	static bool IsRightAngle(float angle)
	{
		float rest = Mathf.Repeat(angle, 90f);
		return rest < 0.01f || rest > 89.99f;
	}

	/// <summary> The axis-aligned bounds of the box bounds rotated by eulerAngles about its center. </summary>
	public static Bounds OrientateBounds(Bounds bounds, Vector3 eulerAngles)
	{
		Quaternion rotation = Quaternion.Euler(eulerAngles);
		Vector3 x = rotation * new Vector3(bounds.extents.x, 0f, 0f);
		Vector3 y = rotation * new Vector3(0f, bounds.extents.y, 0f);
		Vector3 z = rotation * new Vector3(0f, 0f, bounds.extents.z);
		Vector3 extents = new Vector3(
			Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
			Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
			Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
		return new Bounds(bounds.center, extents * 2f);
	}

	/// <summary>
	/// The unit direction nearest to direction whose angle (degrees, from the x axis) is at most clamping plus
	/// variance away from baseOrientation.
	/// </summary>
	public static Vector2 ClampDirectionVector(Vector2 direction, float baseOrientation, float clamping, float variance)
	{
		float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
		float limit = clamping + variance;
		float delta = Mathf.Clamp(Mathf.DeltaAngle(baseOrientation, angle), -limit, limit);
		float result = (baseOrientation + delta) * Mathf.Deg2Rad;
		return new Vector2(Mathf.Cos(result), Mathf.Sin(result));
	}
}
