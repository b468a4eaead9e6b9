/*
 * Keeps the game's configuration variables in one static dictionary keyed by name. Before the
 * first scene loads it gathers cvar definitions by reflection, then reads values from PlayerPrefs,
 * then from an ini file, then from the command line, so a later source overwrites an earlier one
 * for the same name. Each source encodes a variable's type as a one-letter code in front of the
 * name, mapped through a static table. Save writes variables flagged SaveToUserConfig back to
 * PlayerPrefs along with a space-separated list of their keys. The getters return the caller's
 * default when a name is missing or holds another type.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class GameConfig
{
	public static void Save()
	{
		// Calling Save before initialization writes nothing.
		if (_variables == null)
		{
			return;
		}

		Debug.Log("Saving game config");
		SaveToUserConfig(_variables);
	}

	public static ConfigVariable FindVariable(string name)
	{
		ConfigVariable result;
		// Gives null for an unknown name; calling it before RuntimeInitializeOnLoad throws because
		// the dictionary is still null.
		_variables.TryGetValue(name, out result);
		return result;
	}

	public static bool GetBool(string variableName, bool defaultValue = false)
	{
		return GetValue(variableName, defaultValue);
	}

	public static int GetInt(string variableName, int defaultValue = 0)
	{
		return GetValue(variableName, defaultValue);
	}

	public static float GetFloat(string variableName, float defaultValue = 0.0f)
	{
		return GetValue(variableName, defaultValue);
	}

	public static string GetString(string variableName, string defaultValue = null)
	{
		return GetValue(variableName, defaultValue);
	}

	public static T GetValue<T>(string variableName, T defaultValue)
	{
		ConfigVariable configVariable;
		if (_variables.TryGetValue(variableName, out configVariable))
		{
			// The stored type must match T exactly, so GetInt on a float variable returns the
			// default instead of converting.
			if (configVariable is TypedConfigVariable<T>)
			{
				return (configVariable as TypedConfigVariable<T>).Value;
			}
		}

		return defaultValue;
	}

    public static bool HasSomeSavedConfig()
    {
        // True if either key exists, so saves in the legacy form also count.
        return PlayerPrefs.HasKey("configkeys")
            || PlayerPrefs.HasKey("configbin"); // Legacy key
    }

	public static TypedConfigVariable<T> FindOrCreateVariable<T>(string name, T default_value, ConfigVariableFlags flags)
	{
		ConfigVariable cv;
		if (!_variables.TryGetValue(name, out cv))
		{
			// An existing variable keeps its value and flags; the default and flags passed in are
			// used only on creation.
			_variables[name] = cv = TypedConfigVariable.Create(name, default_value, ConfigVariableSource.Default, flags);
		}

		// If the name already exists with another type, the result is null.
		return cv as TypedConfigVariable<T>;
	}

	public static List<ConfigVariable> TrackedCvars { get { return _trackedCvars; } }
	public static ConfigVariable[] GetContentSnapshot()
	{
		return _variables.Values.ToArray();
	}

	[OrderedRuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad, Order = -1)]
    static void RuntimeInitializeOnLoad()
    {
		// The load order matters: each later step overwrites values set by earlier ones.
		_variables = new Dictionary<string, ConfigVariable>();
		PullGlobalCvarDefinitions(_variables);
		LoadValuesFromUserConfig(_variables);
		LoadValuesFromIni(_variables);
		LoadValuesFromCommandLine(_variables);
    }

	static void PullGlobalCvarDefinitions(Dictionary<string, ConfigVariable> config)
	{
		_trackedCvars = new List<ConfigVariable>();

        foreach (Assembly assembly in ReflectionUtil.GameAssemblies)
        {
            Type[] types = assembly.GetTypes();
            foreach (Type t in types)
            {
                Type baseType = t.BaseType;
                // Only types whose direct base is a closed CvarBase<,> count; a class deriving
                // from one of those subclasses is skipped.
                if (baseType == null
                    || !baseType.IsGenericType
                    || baseType.GetGenericTypeDefinition() != typeof(CvarBase<,>))
                {
                    continue;
                }

                // We found a cvar
                MethodInfo createCvarMethod = 
                    t.GetMethod("_Create", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                // _Create is looked up as a public static method, including inherited ones, and
                // called with no arguments.
                ConfigVariable cv = (ConfigVariable)createCvarMethod.Invoke(null, null);
                // A later definition with the same name replaces an earlier one in the dictionary,
                // but both stay in the tracked list.
                config[cv.Name] = cv;
                _trackedCvars.Add(cv);
            }
        }
	}

	static void LoadValuesFromCommandLine(Dictionary<string, ConfigVariable> config)
	{
        var commandlineValues = Commandline.Values;
        foreach (KeyValuePair<string, string> entry in commandlineValues)
        {
            try
			{
                string key = entry.Key;
                // Keys look like "f_speed": type letter, underscore, then name; a key of length
                // two or less would leave no name.
                if (key.Length <= 2 || key[1] != '_')
                {
                    continue;
                }

                ConfigVariableType type = CodeToType(key[0]);
                string name = key.Substring(2);

                var value = ConfigVariable.FromString(type, entry.Value);
                // Flags apply only when the variable is new; an existing one keeps its own flags
                // but takes this value and source.
                UpdateConfig(config, name, value, type, ConfigVariableSource.CommandLine, ConfigVariableFlags.ConsoleEditable);
			}
            catch (Exception)
			{
                // Unknown type letters, unparsable values and type mismatches all end up here, so
                // one bad argument skips only itself.
                Debug.LogWarningFormat("skipping commandline argument {0}:{1}", entry.Key, entry.Value);
			}
        }
	}

    static void LoadValuesFromIni(Dictionary<string, ConfigVariable> config)
    {
        var parent = Directory.GetParent(Application.dataPath);
        // The ini file sits in the folder that contains Application.dataPath.
        string iniPath = parent.FullName + "/ydev.ini";
        LoadValuesFromIni(config, iniPath);
    }

    static void LoadValuesFromIni(Dictionary<string, ConfigVariable> config, string iniPath)
    {
        try
        {
            if (!File.Exists(iniPath))
            {
                return;
            }

            char[] separator = new char[] { '=' };

            string[] lines = File.ReadAllLines(iniPath);
            for (int i = 0; i < lines.Length; ++i)
            {
                string line = lines[i];

                try
                {
                    var parts = line.Split(separator);
                    // A line with no '=' or with more than one is skipped, so a value can never
                    // contain '='.
                    if (parts.Length != 2)
                    {
                        continue;
                    }

                    string key = parts[0].Trim();
                    // Unlike the command line, the second character is skipped without being
                    // checked; an empty key throws here and the line is logged and skipped.
                    var type = CodeToType(key[0]);
                    string name = key.Substring(2);

                    object value = ConfigVariable.FromString(type, parts[1]);
                    UpdateConfig(config, name, value, type, ConfigVariableSource.Ini, ConfigVariableFlags.ConsoleEditable);
                }
                catch (Exception)
                {
                    Debug.LogWarningFormat("skipping line '{0}' in ini file '{1}'", line, iniPath);
                }
            }
        }
        catch (Exception ex)
        {
            // A missing file returns quietly; only read errors are logged.
            Debug.LogException(ex);
        }
    }

	static void LoadValuesFromUserConfig(Dictionary<string, ConfigVariable> config)
	{
        ClearLegacySave();

        const ConfigVariableFlags Flags = ConfigVariableFlags.SaveToUserConfig
            | ConfigVariableFlags.ConsoleEditable
            | ConfigVariableFlags.ShowInArgumentHelp;
        const ConfigVariableSource Source = ConfigVariableSource.UserConfig;

		// Split() with no arguments splits on whitespace. Stored keys look like "cvf_volume", so
		// index 2 holds the type letter and the name starts at index 4.
		string[] saved_keys = PlayerPrefs.GetString("configkeys", string.Empty).Split();
		foreach (var skey in saved_keys)
		{
			try
			{
				string name = skey.Length > 4 ? skey.Substring(4) : string.Empty;
				if (name == string.Empty)
				{
					// Happens when we get multiple spaces as variables separator
					continue;
				}

				object value = null;
                var type = CodeToType(skey[2]);
                if (type == ConfigVariableType.Bool)
				{
					// Bools are stored as ints, and only 1 reads as true.
					value = PlayerPrefs.GetInt(skey, 0) == 1;
				}
				else if (type == ConfigVariableType.Int)
				{
					value = PlayerPrefs.GetInt(skey, 0);
				}
				else if (type == ConfigVariableType.Float)
				{
					value = PlayerPrefs.GetFloat(skey, 0.0f);
				}
				else
				{
					string data = PlayerPrefs.GetString(skey, string.Empty);
					value = ConfigVariable.FromString(type, data);
				}

				// Variables loaded from here get flags that include SaveToUserConfig, so they are
				// written back on the next Save.
				UpdateConfig(config, name, value, type, Source, Flags);
			}
			catch (Exception ex)
			{
				Debug.LogError("error loading key " + skey);
				Debug.LogException(ex);
			}
		}
	}

	static void UpdateConfig(Dictionary<string, ConfigVariable> config, string name, object value, ConfigVariableType type, ConfigVariableSource source, ConfigVariableFlags flags)
	{
		ConfigVariable variable = null;
		if (!config.TryGetValue(name, out variable))
		{
			variable = TypedConfigVariable.Create(name, value, type, source, flags);
			config[name] = variable;
		}
		else
		{
			// The source changes even when the value is equal; a value of the wrong type throws
			// from the setter and is caught by the caller.
			variable.Source = source;
			variable.ValueAsObject = value;
		}
	}

	static void SaveToUserConfig(Dictionary<string, ConfigVariable> config)
	{
		ConfigVariable[] variables = GetContentSnapshot();

		var headers = new List<string>();
		foreach (var v in variables)
		{
			var varname = v.Name;
			if (varname == string.Empty)
			{
				continue;
			}

			// Variables without this flag are never written, whatever their source.
			if ((v.Flags & ConfigVariableFlags.SaveToUserConfig) == 0)
			{
				continue;
			}

			try
			{
				var value = v.ValueAsObject;
				// Builds the PlayerPrefs key, for example "cvb_fullscreen" for a bool named
				// fullscreen.
				string name = "cv" + TypeToCode(v.Type) + "_" + varname;
                if (v.Type == ConfigVariableType.Bool)
				{
					PlayerPrefs.SetInt(name, ((bool)value) ? 1 : 0);
				}
				else if (v.Type == ConfigVariableType.Int)
				{
					PlayerPrefs.SetInt(name, (int)value);
				}
				else if (v.Type == ConfigVariableType.Float)
				{
					PlayerPrefs.SetFloat(name, (float)value);
				}
				else
				{
                    var serializedValue = ConfigVariable.ToString(v.Type, value);
					PlayerPrefs.SetString(name, serializedValue);
				}

				// A key joins the list only after its value is written, so a variable that failed
				// is not read back on the next load.
				headers.Add(name);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				continue;
			}
		}

		string cvarNames = string.Join(" ", headers.ToArray());
		// The whole key list is replaced, so a variable left out of this save is no longer loaded.
		PlayerPrefs.SetString("configkeys", cvarNames);
	}

    static void ClearLegacySave()
    {
        PlayerPrefs.DeleteKey("configbin");
    }

    static char TypeToCode(ConfigVariableType type)
    {
        // The enum value is the index into the code table.
        return _typeToCharCode[(int)type];
    }

    static ConfigVariableType CodeToType(char code)
    {
        // IndexOf returns the first match, so each letter must be unique for codes to map back to
        // one type.
        var result = Array.IndexOf(_typeToCharCode, code);
        if (result < 0)
        {
            throw new Exception("unrecognized config variable type code: " + code);
        }

        return (ConfigVariableType)result;
    }

    static char[] _typeToCharCode;
    static GameConfig()
    {
        // One slot per enum value, filled below with the letters the save and load formats use.
        _typeToCharCode = new char[EnumInfo<ConfigVariableType>.Count];
        _typeToCharCode[(int)ConfigVariableType.Bool] = 'b';
        _typeToCharCode[(int)ConfigVariableType.Int] = 'i';
        _typeToCharCode[(int)ConfigVariableType.Float] = 'f';
        _typeToCharCode[(int)ConfigVariableType.VectorI2] = 'v';
        _typeToCharCode[(int)ConfigVariableType.String] = 's';
        _typeToCharCode[(int)ConfigVariableType.DateTime] = 't';
        _typeToCharCode[(int)ConfigVariableType.ConsoleCommand] = 'w';
    }

	/// <summary>
	/// Holds only the reflected cvar definitions, not variables created by the loaders.
	/// </summary>
	static List<ConfigVariable> _trackedCvars;
	/// <summary>
	/// Stays null until RuntimeInitializeOnLoad runs; most members here dereference it directly.
	/// </summary>
	static Dictionary<string, ConfigVariable> _variables;
}
