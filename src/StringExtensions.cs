using System.Collections.Generic;

public static class StringExtensions
{
	/// <summary>
	/// The characters of both strings taken in turn, first, second, first, ...; once the shorter
	/// one ends the rest of the longer one follows.
	/// </summary>
	public static IEnumerable<char> Interlace(this string first, string second)
	{
		int length = System.Math.Max(first.Length, second.Length);
		for (int i = 0; i < length; i++)
		{
			if (i < first.Length)
				yield return first[i];
			if (i < second.Length)
				yield return second[i];
		}
	}
}
