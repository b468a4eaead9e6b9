/// <summary>
/// String helpers.
/// </summary>
public static class StringUtil
{
	/// <summary>
	/// True for null, empty and whitespace-only strings.
	/// </summary>
	public static bool IsNullOrWhitespaces(this string text)
	{
		return string.IsNullOrEmpty(text) || text.Trim().Length == 0;
	}

	/// <summary>
	/// True for one address of the form name@domain.tld, with no spaces around or inside it.
	/// </summary>
	public static bool IsEmailAddress(this string text)
	{
		return System.Text.RegularExpressions.Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
	}
}
