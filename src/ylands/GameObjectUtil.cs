using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Game object helpers: bounds, colliders and layers of object trees, and wire gizmos built from line renderers
	/// (blocks, lines, circles, spheres, cylinders, diamonds).
	/// </summary>
	public static class GameObjectUtil
	{
		/// <summary>
		/// The union of the bounds of the enabled colliders of go and its children, leaving out triggers unless
		/// includeTriggers and colliders on the ignoredLayers mask; an empty box at go's position when there are none.
		/// </summary>
		public static Bounds GetBounds(this GameObject go, bool includeTriggers = true, int ignoredLayers = 0)
		{
			bool any = false;
			var bounds = new Bounds(go.transform.position, Vector3.zero);
			foreach (var collider in go.GetComponentsInChildren<Collider>())
			{
				if (!collider.enabled || (collider.isTrigger && !includeTriggers) || (ignoredLayers & (1 << collider.gameObject.layer)) != 0)
					continue;
				if (any)
					bounds.Encapsulate(collider.bounds);
				else
					bounds = collider.bounds;
				any = true;
			}
			return bounds;
		}

		/// <summary>
		/// The union of the bounds of the renderers of go and its children.
		/// </summary>
		public static Bounds GetVisualBounds(this GameObject go)
		{
			bool any = false;
			var bounds = new Bounds(go.transform.position, Vector3.zero);
			foreach (var renderer in go.GetComponentsInChildren<Renderer>())
			{
				if (any)
					bounds.Encapsulate(renderer.bounds);
				else
					bounds = renderer.bounds;
				any = true;
			}
			return bounds;
		}

		/// <summary>
		/// The axis-aligned bounds of bounds rotated about its center.
		/// </summary>
		public static Bounds RotateBounds(Bounds bounds, Quaternion rotation)
		{
			return VectorUtil.OrientateBounds(bounds, rotation.eulerAngles);
		}

		/// <summary>
		/// True when point lies inside the box collider, in the box's own (oriented) space.
		/// </summary>
		public static bool TestPointInOABB(Vector3 point, BoxCollider box)
		{
			Vector3 local = box.transform.InverseTransformPoint(point) - box.center;
			Vector3 half = box.size * 0.5f;
			return Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.y) <= half.y && Mathf.Abs(local.z) <= half.z;
		}

		public static Collider[] GetAllColliders(this GameObject go)
		{
			return go != null ? go.GetComponentsInChildren<Collider>(true) : new Collider[0];
		}

		public static void DestroyCollidersOnChildren(Transform root)
		{
			foreach (Transform child in root)
				DestroyComponentsOnObjectAndChildren<Collider>(child);
		}

		public static void DestroyComponentsOnObjectAndChildren<T>(Transform root) where T : Object
		{
			if (root == null)
				return;
			foreach (var component in root.GetComponentsInChildren<T>(true))
				Object.Destroy(component);
		}

		public static bool HasSkinnedMeshRenderer(this GameObject go)
		{
			return go.GetComponentInChildren<SkinnedMeshRenderer>(true) != null;
		}

		public static void SetLayerRecursively(this GameObject go, int layer)
		{
			go.layer = layer;
			foreach (Transform child in go.transform)
				SetLayerRecursively(child.gameObject, layer);
		}

		/// <summary>
		/// Sets the layer of go and its children, except of the objects already on exceptLayer.
		/// </summary>
		public static void SetLayerRecursivelyExcept(this GameObject go, int layer, int exceptLayer)
		{
			if (go.layer != exceptLayer)
				go.layer = layer;
			foreach (Transform child in go.transform)
				SetLayerRecursivelyExcept(child.gameObject, layer, exceptLayer);
		}

		/// <summary>
		/// A line renderer object through points, under parent.
		/// </summary>
		static GameObject CreatePolyline(string name, Vector3[] points, bool loop, Transform parent, Material material, Color color, float width)
		{
			var go = new GameObject(name);
			if (parent != null)
				go.transform.SetParent(parent, false);
			var line = go.AddComponent<LineRenderer>();
			line.sharedMaterial = material;
			line.startColor = line.endColor = color;
			line.startWidth = line.endWidth = width;
			line.loop = loop;
			line.positionCount = points.Length;
			for (int i = 0; i < points.Length; i++)
				line.SetPosition(i, points[i]);
			return go;
		}

		static Vector3[] Circle(Vector3 center, Vector3 axisA, Vector3 axisB, float radius, int segments)
		{
			var points = new Vector3[segments];
			for (int i = 0; i < segments; i++)
			{
				float angle = 2f * Mathf.PI * i / segments;
				points[i] = center + (axisA * Mathf.Cos(angle) + axisB * Mathf.Sin(angle)) * radius;
			}
			return points;
		}

		public static GameObject CreateLine(Vector3 from, Vector3 to, Transform parent, Material material, Color color, float width)
		{
			return CreatePolyline("Line", new[] { from, to }, false, parent, material, color, width);
		}

		/// <summary>
		/// The twelve edges of the box, as an object under parent; centered puts the object's origin at the box's
		/// center (the edges around it), otherwise the edges are where bounds says.
		/// </summary>
		public static GameObject CreateWireBlock(Bounds bounds, Transform parent, Material material, Color color, float width, bool centered = true)
		{
			var go = new GameObject("WireBlock");
			if (parent != null)
				go.transform.SetParent(parent, false);
			Vector3 c = centered ? Vector3.zero : bounds.center;
			if (centered)
				go.transform.localPosition = bounds.center;
			Vector3 e = bounds.extents;
			var corners = new Vector3[8];
			for (int i = 0; i < 8; i++)
				corners[i] = c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
			for (int i = 0; i < 8; i++)
				for (int axis = 1; axis < 8; axis <<= 1)
					if ((i & axis) == 0)
						CreateLine(corners[i], corners[i | axis], go.transform, material, color, width);
			return go;
		}

		public static GameObject CreateWireSphere(Vector3 center, float radius, int segments, Transform parent, Material material, Color color, float width)
		{
			var go = new GameObject("WireSphere");
			if (parent != null)
				go.transform.SetParent(parent, false);
			CreatePolyline("Circle", Circle(center, Vector3.right, Vector3.forward, radius, segments), true, go.transform, material, color, width);
			CreatePolyline("Circle", Circle(center, Vector3.right, Vector3.up, radius, segments), true, go.transform, material, color, width);
			CreatePolyline("Circle", Circle(center, Vector3.forward, Vector3.up, radius, segments), true, go.transform, material, color, width);
			return go;
		}

		/// <summary>
		/// An upright cylinder as high as it is wide, centered on center.
		/// </summary>
		public static GameObject CreateWireCylinder(Vector3 center, float radius, int segments, Transform parent, Material material, Color color, float width)
		{
			var go = new GameObject("WireCylinder");
			if (parent != null)
				go.transform.SetParent(parent, false);
			var top = Circle(center + Vector3.up * radius, Vector3.right, Vector3.forward, radius, segments);
			var bottom = Circle(center - Vector3.up * radius, Vector3.right, Vector3.forward, radius, segments);
			CreatePolyline("Top", top, true, go.transform, material, color, width);
			CreatePolyline("Bottom", bottom, true, go.transform, material, color, width);
			for (int i = 0; i < segments; i += Mathf.Max(1, segments / 4))
				CreateLine(top[i], bottom[i], go.transform, material, color, width);
			return go;
		}

		/// <summary>
		/// An octahedron whose corners lie size away from its center on each axis.
		/// </summary>
		public static GameObject CreateWireDiamond(float size, Transform parent, Material material, Color color, float width)
		{
			var go = new GameObject("WireDiamond");
			if (parent != null)
				go.transform.SetParent(parent, false);
			var ring = new[] { Vector3.right * size, Vector3.forward * size, Vector3.left * size, Vector3.back * size };
			CreatePolyline("Ring", ring, true, go.transform, material, color, width);
			foreach (var corner in ring)
			{
				CreateLine(corner, Vector3.up * size, go.transform, material, color, width);
				CreateLine(corner, Vector3.down * size, go.transform, material, color, width);
			}
			return go;
		}

		/// <summary>
		/// A circle of radius around point, in the plane that normal (or, when it is zero, the normal direction)
		/// stands on.
		/// </summary>
		public static GameObject CreateProjectedCircleOnTerrain(Vector3 point, Vector3 normal, NormalDirection direction, float radius, int segments, Transform parent, Material material, Color color, float width)
		{
			Vector3 a, b;
			PlaneAxes(normal, direction, out a, out b);
			return CreatePolyline("ProjectedCircle", Circle(point, a, b, radius, Mathf.Max(segments, 3) * 4), true, parent, material, color, width);
		}

		/// <summary>
		/// A square with sides twice size around point, in the plane that normal (or, when it is zero, the normal
		/// direction) stands on.
		/// </summary>
		public static GameObject CreateProjectedSquareOnTerrain(Vector3 point, Vector3 normal, NormalDirection direction, float size, int segments, Transform parent, Material material, Color color, float width)
		{
			Vector3 a, b;
			PlaneAxes(normal, direction, out a, out b);
			var corners = new[] { point + (a + b) * size, point + (a - b) * size, point - (a + b) * size, point - (a - b) * size };
			return CreatePolyline("ProjectedSquare", corners, true, parent, material, color, width);
		}

		static void PlaneAxes(Vector3 normal, NormalDirection direction, out Vector3 a, out Vector3 b)
		{
			if (normal == Vector3.zero)
			{
				switch (direction)
				{
					case NormalDirection.Left:
					case NormalDirection.Right:
						normal = Vector3.right;
						break;
					case NormalDirection.Up:
					case NormalDirection.Down:
						normal = Vector3.up;
						break;
					default:
						normal = Vector3.forward;
						break;
				}
			}
			normal.Normalize();
			a = Vector3.Cross(normal, Mathf.Abs(normal.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
			b = Vector3.Cross(normal, a);
		}
	}
}
