using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A named setting of GameConfig. Its value is set in layers (ConfigVariableSource): the definition's default,
/// then the saved user config, the ini file and the command line. Values are read from and written to text with
/// FromString and ToString.
/// </summary>
public abstract class ConfigVariable
{
	protected ConfigVariable(ConfigVariableType type, string name)
	{
		Type = type;
		Name = name;
	}

	public string Name { get; private set; }

	public ConfigVariableType Type { get; private set; }

	/// <summary>
	/// The layer the current value came from.
	/// </summary>
	public ConfigVariableSource Source { get; set; }

	internal ConfigVariableFlags _flags;

	public ConfigVariableFlags Flags { get { return _flags; } }

	/// <summary>
	/// Set when the value changes.
	/// </summary>
	public bool IsDirty { get; set; }

	public abstract object ValueAsObject { get; set; }

	/// <summary>
	/// Called after every change of the value.
	/// </summary>
	public event Action ChangeListener;

	protected void FireChanges()
	{
		if (ChangeListener != null)
			ChangeListener();
	}

	public static object FromString(ConfigVariableType type, string text)
	{
		switch (type)
		{
		case ConfigVariableType.Bool:
			return text == "1" || (text != "0" && bool.Parse(text));
		case ConfigVariableType.Int:
			return int.Parse(text, CultureInfo.InvariantCulture);
		case ConfigVariableType.Float:
			return float.Parse(text, CultureInfo.InvariantCulture);
		case ConfigVariableType.VectorI2:
			{
				var parts = text.Split();
				return new VectorI2(int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture));
			}
		case ConfigVariableType.Vector3:
			{
				var parts = text.Split();
				return new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
			}
		case ConfigVariableType.String:
			return text;
		case ConfigVariableType.DateTime:
			return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		default:
			throw new Exception(string.Format("config variable type {0} has no text form", type));
		}
	}

	public static string ToString(ConfigVariableType type, object value)
	{
		switch (type)
		{
		case ConfigVariableType.Bool:
		case ConfigVariableType.Int:
		case ConfigVariableType.String:
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		case ConfigVariableType.Float:
			return ((float)value).ToString("R", CultureInfo.InvariantCulture);
		case ConfigVariableType.VectorI2:
			{
				var v = (VectorI2)value;
				return string.Format(CultureInfo.InvariantCulture, "{0} {1}", v.x, v.y);
			}
		case ConfigVariableType.Vector3:
			{
				var v = (Vector3)value;
				return string.Format(CultureInfo.InvariantCulture, "{0:R} {1:R} {2:R}", v.x, v.y, v.z);
			}
		case ConfigVariableType.DateTime:
			return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
		default:
			throw new Exception(string.Format("config variable type {0} has no text form", type));
		}
	}
}
