using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Converts a pose (position and Euler angles) between world space and the local space of a
	/// root pose.
	/// </summary>
	public static class TransformHelper
	{
		public static void ApplyLocalTransform(Vector3 rootPosition, Vector3 rootEuler, Vector3 localPosition, Vector3 localEuler,
			out Vector3 globalPosition, out Vector3 globalEuler)
		{
			Quaternion rootRotation = Quaternion.Euler(rootEuler);
			globalPosition = rootPosition + rootRotation * localPosition;
			globalEuler = (rootRotation * Quaternion.Euler(localEuler)).eulerAngles;
		}

		public static void GetLocalTransformData(Vector3 rootPosition, Vector3 rootEuler, Vector3 globalPosition, Vector3 globalEuler,
			out Vector3 localPosition, out Vector3 localEuler)
		{
			Quaternion inverseRoot = Quaternion.Inverse(Quaternion.Euler(rootEuler));
			localPosition = inverseRoot * (globalPosition - rootPosition);
			localEuler = (inverseRoot * Quaternion.Euler(globalEuler)).eulerAngles;
		}
	}
}
