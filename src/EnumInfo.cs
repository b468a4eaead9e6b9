/*
 * Caches the names, values and count of enum T once per type, plus the names not starting with an
 * underscore.
 */
using System;
using System.Linq;

public static class EnumInfo<T> where T: struct
{
	public static readonly T[]    Values;
	public static readonly string[] Names;
	public static readonly int    Count;
	public static readonly string[] NamesNoUnderscoreStart;

	static EnumInfo()
	{
		Names     = System.Enum.GetNames(typeof(T));
		Values    = (T[])System.Enum.GetValues(typeof(T));
		Count     = Values.Length;
		// x[0] is always readable, because enum member names are never empty.
		NamesNoUnderscoreStart = Names.Where(x => x[0] != '_').ToArray();
	}
}
