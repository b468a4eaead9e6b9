using System;
using System.Collections.Generic;

/// <summary>
/// Operations on the set of recursive attributes found on one member.
/// </summary>
public static class RecursiveAttributeHelpers
{
	/// <summary>
	/// Sorts in place by target, then by attribute type name, so that equal sets come out in equal order.
	/// </summary>
	public static void OrderCanonically<T>(T[] tags) where T : RecursiveAttributeBase
	{
		Array.Sort(tags, (a, b) =>
		{
			int c = ((int)a.Target).CompareTo((int)b.Target);
			return c != 0 ? c : string.CompareOrdinal(a.GetType().FullName, b.GetType().FullName);
		});
	}

	/// <summary>
	/// A set is valid when no two attributes of one type aim at the same target.
	/// </summary>
	public static bool IsValidSet<T>(T[] tags) where T : RecursiveAttributeBase
	{
		for (int i = 0; i < tags.Length; i++)
			for (int j = i + 1; j < tags.Length; j++)
				if (tags[i].Target == tags[j].Target && tags[i].GetType() == tags[j].GetType())
					return false;
		return true;
	}

	/// <summary>
	/// The attribute aimed at the value itself, or null.
	/// </summary>
	public static T FindDefault<T>(T[] tags) where T : RecursiveAttributeBase
	{
		for (int i = 0; i < tags.Length; i++)
			if (tags[i].Target == RAT.ToContext)
				return tags[i];
		return null;
	}

	/// <summary>
	/// The attributes that aim at the given part, aimed at the part's value itself; one of a kind
	/// (a field may name the same part twice, e.g. through Key and Both).
	/// </summary>
	public static T[] ForSubtarget<T>(this T[] tags, RAT subtarget) where T : RecursiveAttributeBase
	{
		List<T> result = null;
		for (int i = 0; i < tags.Length; i++)
		{
			if ((tags[i].Target & subtarget) != 0 && (result == null || !result.Exists(t => t.GetType() == tags[i].GetType())))
			{
				if (result == null)
					result = new List<T>();
				result.Add((T)tags[i].Retarget(RAT.ToContext));
			}
		}
		return result != null ? result.ToArray() : EmptyArray<T>.Instance;
	}
}
