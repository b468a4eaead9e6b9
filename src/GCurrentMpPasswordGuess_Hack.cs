/// <summary>
/// Global static slot holding one string, written by the online game list whenever a passphrase is
/// submitted.
/// </summary>
public static class GCurrentMpPasswordGuess_Hack
{
	public static string Value;
}
