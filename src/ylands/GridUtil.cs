using UnityEngine;

namespace ylands
{
	/// <summary>
	/// The building grid: cubes of a fixed size in a grid frame (an offset and an orientation, for example a
	/// vehicle's), cell centers at half-cell positions, and the cross gizmos that show the grid around a point.
	/// </summary>
	public static class GridUtil
	{
		const int kCrossesPerSide = 5;

		public static Vector3 ToLocalGrid(Vector3 world, Vector3 gridOffset, Quaternion gridOrientation)
		{
			return Quaternion.Inverse(gridOrientation) * (world - gridOffset);
		}

		public static Vector3 ToWorldGrid(Vector3 local, Vector3 gridOffset, Quaternion gridOrientation)
		{
			return gridOrientation * local + gridOffset;
		}

		/// <summary>
		/// The side of a cube that a surface with this normal faces, in the grid frame.
		/// </summary>
		public static SnapSide GetSnapSide(Vector3 normal, Quaternion gridOrientation)
		{
			Vector3 n = Quaternion.Inverse(gridOrientation) * normal;
			float ax = Mathf.Abs(n.x), ay = Mathf.Abs(n.y), az = Mathf.Abs(n.z);
			if (ay >= ax && ay >= az)
				return n.y >= 0f ? SnapSide.Top : SnapSide.Bottom;
			if (ax >= az)
				return n.x >= 0f ? SnapSide.Right : SnapSide.Left;
			return n.z >= 0f ? SnapSide.Front : SnapSide.Back;
		}

		static Vector3 SideNormal(SnapSide side)
		{
			switch (side)
			{
				case SnapSide.Top: return Vector3.up;
				case SnapSide.Bottom: return Vector3.down;
				case SnapSide.Right: return Vector3.right;
				case SnapSide.Left: return Vector3.left;
				case SnapSide.Front: return Vector3.forward;
				case SnapSide.Back: return Vector3.back;
				default: return Vector3.zero;
			}
		}

		/// <summary>
		/// The center of the grid cell on the given side of the surface at position.
		/// </summary>
		public static Vector3 ClampBlockPosition(Vector3 position, SnapSide side, float cubeSize, Vector3 gridOffset, Quaternion gridOrientation)
		{
			Vector3 local = ToLocalGrid(position, gridOffset, gridOrientation) + SideNormal(side) * (cubeSize * 0.01f);
			local = new Vector3(
				(Mathf.Floor(local.x / cubeSize) + 0.5f) * cubeSize,
				(Mathf.Floor(local.y / cubeSize) + 0.5f) * cubeSize,
				(Mathf.Floor(local.z / cubeSize) + 0.5f) * cubeSize);
			return ToWorldGrid(local, gridOffset, gridOrientation);
		}

		/// <summary>
		/// Moves a clamped cube out along the side's normal by the whole cells that lie behind the surface hit at
		/// hitPosition (the hit point is rounded to 0.01, which can put a face's point into the cell behind it). A cell
		/// that the surface only cuts (terrain, off the grid) stays: the placing logic decides how far it may sink.
		/// </summary>
		public static Vector3 OffsetBlockPosition(Vector3 hitPosition, Vector3 clampedPosition, SnapSide side, float cubeSize, Quaternion gridOrientation)
		{
			Vector3 normal = gridOrientation * SideNormal(side);
			float cells = Mathf.Floor(0.6f - Vector3.Dot(clampedPosition - hitPosition, normal) / cubeSize);
			if (cells <= 0f)
				return clampedPosition;
			return clampedPosition + normal * (cells * cubeSize);
		}

		/// <summary>
		/// Fills parent with a square of crosses one cell apart, to mark grid points.
		/// </summary>
		public static void CreateGridGameObjects(GameObject parent, float cubeSize)
		{
			float arm = cubeSize * 0.1f;
			int half = kCrossesPerSide / 2;
			for (int x = -half; x <= half; x++)
			{
				for (int z = -half; z <= half; z++)
				{
					var center = new Vector3(x * cubeSize, 0f, z * cubeSize);
					var cross = new GameObject("Cross");
					cross.transform.SetParent(parent.transform, false);
					GameObjectUtil.CreateLine(center - Vector3.right * arm, center + Vector3.right * arm, cross.transform, null, Color.white, arm * 0.2f);
					GameObjectUtil.CreateLine(center - Vector3.forward * arm, center + Vector3.forward * arm, cross.transform, null, Color.white, arm * 0.2f);
				}
			}
		}

		/// <summary>
		/// Lays the crosses on the placing surface: on the grid point nearest to hitPoint, facing along hitNormal.
		/// </summary>
		public static void UpdateCrossGizmosPlacing(Vector3 hitPoint, Vector3 hitNormal, GameObject parent, float cubeSize, Vector3 gridOffset, Quaternion gridOrientation, bool hidden)
		{
			Vector3 local = ToLocalGrid(hitPoint, gridOffset, gridOrientation);
			Vector3 localNormal = Quaternion.Inverse(gridOrientation) * hitNormal;
			Vector3 snapped = new Vector3(
				Mathf.Round(local.x / cubeSize) * cubeSize,
				Mathf.Round(local.y / cubeSize) * cubeSize,
				Mathf.Round(local.z / cubeSize) * cubeSize);
			// The crosses stay on the surface along the normal and snap to grid points across it.
			snapped += Vector3.Project(local - snapped, localNormal);
			PlaceCrosses(parent, ToWorldGrid(snapped, gridOffset, gridOrientation), gridOrientation * localNormal, gridOrientation, hidden);
		}

		/// <summary>
		/// Lays the crosses through pivot, on the plane with the given normal.
		/// </summary>
		public static void UpdateCrossGizmosEditor(Vector3 pivot, Vector3 normal, GameObject parent, float gridSize, Vector3 gridOffset, Quaternion gridOrientation, bool hidden)
		{
			UpdateCrossGizmosPlacing(pivot, normal, parent, gridSize, gridOffset, gridOrientation, hidden);
		}

		static void PlaceCrosses(GameObject parent, Vector3 position, Vector3 normal, Quaternion gridOrientation, bool hidden)
		{
			parent.SetActive(!hidden);
			parent.transform.position = position;
			parent.transform.rotation = Quaternion.FromToRotation(gridOrientation * Vector3.up, normal) * gridOrientation;
		}
	}
}
