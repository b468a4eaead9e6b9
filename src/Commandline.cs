using System;
using System.Collections.Generic;

/// <summary>
/// The game's command line as "-key:value", "-key value" or "-key" (empty value) arguments.
/// </summary>
public static class Commandline
{
	static Dictionary<string, string> _values;

	/// <summary>
	/// The arguments by key (without the dash). Read from the process's command line unless Set gave others.
	/// </summary>
	public static Dictionary<string, string> Values
	{
		get
		{
			if (_values == null)
			{
				var args = Environment.GetCommandLineArgs();
				var rest = new string[Math.Max(0, args.Length - 1)];
				Array.Copy(args, 1, rest, 0, rest.Length);
				Set(rest);
			}
			return _values;
		}
	}

	/// <summary>
	/// Takes the arguments that a start hands to the game (the program name not included).
	/// </summary>
	public static void Set(string[] args)
	{
		var values = new Dictionary<string, string>();
		for (int i = 0; i < args.Length; i++)
		{
			string arg = args[i];
			if (arg.Length < 2 || arg[0] != '-')
				continue;
			string key = arg.Substring(1);
			string value = string.Empty;
			int colon = key.IndexOf(':');
			if (colon >= 0)
			{
				value = key.Substring(colon + 1);
				key = key.Substring(0, colon);
			}
			else if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
			{
				value = args[++i];
			}
			values[key] = value;
		}
		_values = values;
	}

	public static bool Has(string key)
	{
		return Values.ContainsKey(key);
	}

	public static bool TryGetInt(string key, out int value)
	{
		string text;
		value = 0;
		return Values.TryGetValue(key, out text) && int.TryParse(text, out value);
	}
}
