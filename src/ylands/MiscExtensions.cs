using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;

/// Misculaneous extensions methods that help shorten and, or lengthen code.
namespace ylands {
	/// <summary>
	/// Various utility extension methods.
	/// </summary>
	public static class MiscExtensions {
		/// <summary>
		/// Turn anything into a nullable value.
		/// </summary>
		/// <code>und thus: some_func(a == 3 ? b : ((int?)null));</code>
		/// can be written as:
		/// <code>some_func(a == 3 ? b : MakeNullable());</code>
		public static T? MakeNullable<T>(this T value) where T : struct {
			return value;
		}

		/// <summary>
		/// Ensures a int is between min and max.
		/// </summary>
		/// <param name="i">Integral value to clamp.</param>
		/// <param name="min">Minimum value.</param>
		/// <param name="max">Maximum value.</param>
		/// <returns>Int between max-min.</returns>
		public static int Clamp(this int i, int min, int max) {
			// If min is above max, the result is always max. For example, 5.Clamp(10, 0) gives 0.
			return Math.Min(max, Math.Max(i, min));
		}

		/// <summary>
		/// Converts the array segment into a segment where segment.Index = 0,
		/// either in place or be creating a copy.
		/// </summary>
		public static ArraySegment<T> GetAsZeroBasedBlock<T>(this ArraySegment<T> segment) {
			// A zero offset returns the same segment sharing the original array. Its Count may
			// still be shorter than Array.Length.
			return segment.Offset == 0 ? segment : segment.Copy();
		}
		/// <summary>
		/// Shorter version of <code>new ArraySegment<T>(arr, start, length)</code>.
		/// </summary>
		public static ArraySegment<T> MakeSegment<T>(this T[] arr, int start, int length) {
			return new ArraySegment<T>(arr, start, length);
		}

		/// <summary>
		/// Shorter version of <code>new ArraySegment<T>(arr, 0, arr.Length)</code>.
		/// </summary>
		public static ArraySegment<T> MakeSegment<T>(this T[] arr) {
			return MakeSegment(arr, 0, arr.Length);
		}

		/// <summary>
		/// Creates a normalized copy of this array segment: that means a copy of the same bytes,
		/// but with an index of 0.
		/// </summary>
		public static ArraySegment<T> Copy<T>(this ArraySegment<T> segment) {
			// A default segment stays default instead of throwing.
			if (segment.Array == null)
				return default(ArraySegment<T>);
			T[] buffer = new T[segment.Count];
			Array.Copy(segment.Array, segment.Offset, buffer, 0, segment.Count);
			return buffer.MakeSegment();
		}

		public static bool IsValid(this ArraySegment<byte> segment) {
			return segment.Array != null;
		}

		/// <summary>
		/// Short version of <code>string.Format</code>.
		/// </summary>
		public static string Format(this string str, params object[] pars) {
			return string.Format(str, pars);
		}

		/// <summary>
		/// See <get cref="Format"/>
		/// </summary>
		public static string Fmt(this string str, params object[] pars) {
			return string.Format(str, pars);
		}

		/// <summary>
		/// Concatenates two arrays into one.
		/// </summary>
		public static T[] Concat<T>(this T[] first, T[] second) {
			var final = new T[first.Length + second.Length];
			first.CopyTo(final, 0);
			second.CopyTo(final, first.Length);
			return final;
		}

		/// <summary>
		/// Returns a string in form of "(x, y, z)". Convenient for debug output.
		/// </summary>
		public static string Str(this VectorI3 v) {
			return String.Format("({0}, {1}, {2})", v[0], v[1], v[2]);
		}

		/// <summary>
		/// Works like <c>Transform.parent</c> except that it will look recursively all
		/// the way up (instead of a single level up).
		/// </summary>
		public static Transform FindParent(this Transform t, string name) {
			// The search starts at the parent, so t itself is never matched. Null is returned when
			// no ancestor has the name.
			t = t.parent;
			while (t && (t.name != name))
				t = t.parent;
			return t;
		}

		/// <summary>
		/// Depth-first: each child is tested before its own descendants, and the first match wins.
		/// </summary>
		public static Transform FindChildRecursive(this Transform t, Predicate<Transform> p) {
			for (int i = 0; i < t.childCount; i++) {
				var child = t.GetChild(i);
				if (p(child))
					return child;
				var deep = FindChildRecursive(child, p);
				if (deep != null)
					return deep;
			}
			return null;
		}

		public static Transform FindChildRecursive(this Transform t, string name) {
			// Direct children are tried first. Only then does the search go into each child's
			// subtree in order.
			Transform child = t.FindChild(name);
			if (!child) {
				for (int i = 0, count = t.childCount; i < count; i++) {
					child = t.GetChild(i).FindChildRecursive(name);
					if (child)
						break;
				}
			}
			return child;
		}

		public static Component AddMissingComponent(this GameObject go, Type type) {
			Component component = go.GetComponent(type);
			// Unity's overloaded == also treats a destroyed component as missing.
			if (component == null)
				component = go.AddComponent(type);
			return component;
		}

		public static T AddMissingComponent<T>(this GameObject go) where T : Component {
			T component = go.GetComponent<T>();

			if (component.IsNull()) {
				component = go.AddComponent<T>();
			}

			return component;
		}
	}
}
