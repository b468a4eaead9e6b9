/// <summary>
/// String helpers.
/// </summary>
public static class StringUtil
{
	/// <summary>
	/// True for null, empty and whitespace-only strings.
	/// </summary>
	public static bool IsNullOrWhitespaces(string text)
	{
		return string.IsNullOrEmpty(text) || text.Trim().Length == 0;
	}
}
