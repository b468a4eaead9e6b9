using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	public static class DebugUtil
	{
		public static List<System.TimeSpan> times = new List<System.TimeSpan>();

		/// Records a time sample for benchmark measuring
		public static void RecordTime()
		{
			// Uses process CPU time, not wall-clock time, so idle waits are not counted.
			times.Add(System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime);
		}

		public static void PrintLastTimeDelta(string message)
		{
			if (times.Count < 2)
				return;
		}

		/// Draws a wire cross around point with a given color
		public static void DrawWireCross(Vector3 point, float size, Color color, float time = 10f)
		{
			// Halved so each arm extends size/2 on either side, e.g. size 1 spans -0.5 to +0.5.
			size /= 2;

			// One line per axis, so the cross is three segments through the point.
			for (var i = 0; i < 3; i++)
			{
				Vector3 start = point, end = point;
				start[i] -= size;
				end[i] += size;
				Debug.DrawLine(start, end, color, time);
			}
		}

		/// Draws wireframe XYZ compass at a point with a given orientation 
		public static void DrawAxes(Vector3 point, Quaternion orientation, float time)
		{
			// Axis colours follow the usual convention: forward blue, up green, right red, each
			// one unit long.
			Debug.DrawLine(point, point + orientation * Vector3.forward, Color.blue, time);
			Debug.DrawLine(point, point + orientation * Vector3.up, Color.green, time);
			Debug.DrawLine(point, point + orientation * Vector3.right, Color.red, time);
		}

		/// Draws a box at a point with given dimentions
		public static void DrawWireCube(Vector3 center, Vector3 size, Color color, float time = 10f)
		{
			// Halved into extents; each corner is center plus or minus one extent per axis.
			size /= 2;

			for (var i = 0; i < 3; i++)
			{
				// Each pair (i, j) picks a face plane; k is the remaining axis the four edges run
				// along.
				for (var j = i + 1; j < 3; j++)
				{
					// With axes 0, 1 and 2 summing to 3, k is the axis left over, e.g. i=0, j=2
					// gives k=1.
					var k = 3 - i - j;
					Vector3 t;
					Vector3 p1, p2;
					p2 = p1 = center;

					// Each edge starts at center minus the extent on k and ends at center plus it.
					t = p1; t[k] -= size[k]; p1 = t;
					t = p2; t[k] += size[k]; p2 = t;

					// The four corner combinations of i and j below give the four parallel edges,
					// so the three pairs draw all twelve box edges.
					t = p1; t[i] = center[i] - size[i]; t[j] = center[j] - size[j]; p1 = t;
					t = p2; t[i] = center[i] - size[i]; t[j] = center[j] - size[j]; p2 = t;

					Debug.DrawLine(p1, p2, color, time);

					t = p1; t[i] = center[i] + size[i]; t[j] = center[j] + size[j]; p1 = t;
					t = p2; t[i] = center[i] + size[i]; t[j] = center[j] + size[j]; p2 = t;

					Debug.DrawLine(p1, p2, color, time);

					t = p1; t[i] = center[i] + size[i]; t[j] = center[j] - size[j]; p1 = t;
					t = p2; t[i] = center[i] + size[i]; t[j] = center[j] - size[j]; p2 = t;

					Debug.DrawLine(p1, p2, color, time);

					t = p1; t[i] = center[i] - size[i]; t[j] = center[j] + size[j]; p1 = t;
					t = p2; t[i] = center[i] - size[i]; t[j] = center[j] + size[j]; p2 = t;

					Debug.DrawLine(p1, p2, color, time);
				}
			}
		}

		/// Throws an exception if the object is null
		public static T NullThrow<T>(this T obj, string msg) where T : class
		{
			if (obj == null) throw new System.Exception(msg);
			return obj;
		}

		/// Throws an exception if the string is null or empty
		public static string EnsureNotEmpty(this string obj, string msg)
		{
			if (string.IsNullOrEmpty(obj)) throw new System.Exception(msg);
			return obj;
		}

		/// Throws an exception if the value is false
		public static void FalseThrow(this bool p, string msg)
		{
			if (!p) throw new System.Exception(msg);
		}

		/// Throws an exception if the value is true
		public static void TrueThrow(this bool p, string msg)
		{
			if (p) throw new System.Exception(msg);
		}

		/// Splits the string by whitespaces
		public static string[] SplitWhitesplace(this string str) { return str.Split((string[])null, System.StringSplitOptions.RemoveEmptyEntries); }

		/// Compares two objects even when they are null
		public static bool EqualsNullPar(this object o1, object o2) { return (o1 == null) ? (o2 == null) : o1.Equals(o2); }

		/// Returns a next value in enumeration specified. Note, it will loop to the first element if necessary
		public static T NextEnumValue<T>(this T value) where T : struct
		{
			if (!typeof(T).IsEnum) throw new System.InvalidOperationException("Only works on enumeration types");
			var values = (T[])System.Enum.GetValues(typeof(T));
			// The cast to T[] requires T to be an enum, which the check above enforces.
			var i = System.Array.IndexOf(values, value);
			// Wraps the last value to the first; a value not defined in the enum gives index -1
			// and so returns the first value.
			i = (i + 1) % values.Length;
			return values[i];
		}

		/// Returns the next element of the enumerator, or the default value if there is none
		public static T FirstOrDefault<T>(this System.Collections.Generic.IEnumerator<T> en)
		{
			// Advances the enumerator, so a second call returns the following element.
			return en.MoveNext() ? en.Current : default(T);
		}

		/// Casts to a specified type, raising a helpful exception upon failure 
		public static T CheckedCast<T>(this object o) where T : class
		{
			if (o == null) throw new System.ArgumentNullException();
			try
			{
				return (T)o;
			}
			catch (System.Exception)
			{
				throw new System.ArgumentException("Argument must be convertible to " + typeof(T).Name + " ( was " + o.GetType().Name);
			}
		}
	}
}
