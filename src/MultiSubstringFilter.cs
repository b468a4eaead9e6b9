using System;
using System.Globalization;

/// <summary>
/// Matches a subject against a list of substrings.
/// </summary>
public static class MultiSubstringFilter {
	/// <summary>
	/// Only space, tab and newline separate words. A carriage return stays inside a word.
	/// </summary>
	private static readonly char[] kWhitespace = new[] { ' ', '\t', '\n' };
	private static readonly CompareInfo InvariantCompareInfo = CultureInfo.InvariantCulture.CompareInfo;

	/// <summary>
	/// Gets the filter string.
	/// </summary>
	/// <returns>The filter string.</returns>
	/// <param name="filterInput">Input string.</param>
	public static string[] GetFilterString(string filterInput) {
		string[] filter = filterInput.Split(kWhitespace, System.StringSplitOptions.RemoveEmptyEntries);
		// Sorting makes two filters equal regardless of word order. Duplicates are kept, so "a a"
		// and "a" differ.
		Array.Sort(filter);
		return filter;
	}

	/// <summary>
	/// Determines if the filter values are the their array indices.
	/// </summary>
	/// <returns><c>true</c> if filter 1 equals filter 2; otherwise, <c>false</c>.</returns>
	/// <param name="filter1">Filter 1.</param>
	/// <param name="filter2">Filter 2.</param>
	public static bool FilterEqual(string[] filter1, string[] filter2) {
		if (filter1.Length != filter2.Length)
			return false;

		for (int i = 0; i < filter1.Length; i++) {
			if (filter1[i] != filter2[i])
				return false;
		}
		return true;
	}
	/// <summary>
	/// Check if the subject matches the whole filter
	/// </summary>
	/// <returns><c>true</c>, if all was matchesed, <c>false</c> otherwise.</returns>
	/// <param name="filter">Filter.</param>
	/// <param name="subject">Subject.</param>
	public static bool MatchesAll(string[] filter, string subject) {
		// A null or empty filter matches every subject. Contains is ordinal and case-sensitive.
		if (filter != null) {
			for (int j = 0; j < filter.Length; j++) {
				if (!subject.Contains(filter[j])) {
					return false;
				}
			}
		}
		return true;
	}
	/// <summary>
	/// Check if the subject matches the whole filter
	/// </summary>
	/// <returns><c>true</c>, if all was matchesed, <c>false</c> otherwise.</returns>
	/// <param name="filter">Filter.</param>
	/// <param name="subject">Subject.</param>
	public static bool MatchesAllCultureInvariant(string[] filter, string subject) {
		if (filter != null) {
			for (int j = 0; j < filter.Length; j++) {
				// Diacritics and full/half-width forms are ignored, so "cafe" matches "café". Case
				// still matters because IgnoreCase is not set.
				if (InvariantCompareInfo.IndexOf(subject, filter[j], CompareOptions.IgnoreNonSpace | CompareOptions.IgnoreWidth) < 0) {
					return false;
				}
			}
		}
		return true;
	}
}
