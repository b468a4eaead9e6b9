/*
 * Defines the value kinds, sources and flags a configuration variable can carry, and builds typed
 * variables either from a generic type argument or from a runtime type tag with a boxed value.
 * TypedConfigVariable<T> stores the value; setting a different value, judged by the default
 * equality comparer, marks it dirty and calls FireChanges. Each small subclass only fixes the type
 * tag for one value type. Both factories set Source and the flags after the constructor runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public enum ConfigVariableType
{
	Bool,
	Int,
	Float,
	VectorI2,
	String,
	DateTime,
	/// <summary>
	/// Neither factory builds a variable for this kind, so asking either one for it throws.
	/// </summary>
	ConsoleCommand,
	Vector3,
	_Count
}

public enum ConfigVariableSource
{
	Default,		// variable hasn't been initialized from any source yet
	Ini,			// initialized from the ydev.ini file
	UserConfig,
	CommandLine
}

[Flags]
public enum ConfigVariableFlags
{
	/// <summary>
	/// The values are single bits, so they can be combined; GameConfig writes only variables with
	/// SaveToUserConfig set to PlayerPrefs.
	/// </summary>
	SaveToUserConfig = 1 << 0,
	ConsoleEditable = 1 << 1,
	ShowInArgumentHelp = 1 << 2,
}

public static class TypedConfigVariable
{
	/// <summary>
	/// Creates a new ConfigVariable of type T
	/// </summary>
	public static TypedConfigVariable<T> Create<T>(string name, T value, ConfigVariableSource source, ConfigVariableFlags flags)
	{
		ConfigVariable variable = null;

        Type type = typeof(T);
        // Types are compared exactly, so a related type such as int? or double matches no branch
        // and reaches the exception.
        if (type == typeof(bool))
		{
			// The value goes through object because a generic T cannot be cast straight to bool;
			// with T already known to be bool, the unbox cannot fail.
			variable = new BoolConfigVariable(name, (bool)(object)value);
		}
		else if (type == typeof(int))
		{
			variable = new IntConfigVariable(name, (int)(object)value);
		}
        else if (type == typeof(float))
		{
			variable = new FloatConfigVariable(name, (float)(object)value);
		}
		else if (type == typeof(VectorI2))
		{
			variable = new VectorI2ConfigVariable(name, (VectorI2)(object)value);
		}
		else if (type == typeof(Vector3))
		{
			variable = new Vector3ConfigVariable(name, (Vector3)(object)value);
		}
		else if (type == typeof(string))
		{
			variable = new StringConfigVariable(name, (string)(object)value);
		}
		else if (type == typeof(DateTime))
		{
			variable = new DateTimeConfigVariable(name, (DateTime)(object)value);
		}
		else
		{
			throw new Exception(string.Format("unsupported variable type {0}", type));
		}

		variable.Source = source;
		variable._flags = flags;
		// Each branch builds the subclass whose T matches the requested type, so this cast gives
		// back the variable just built.
		return variable as TypedConfigVariable<T>;
	}

	/// <summary>
	/// The boxed value must hold exactly the named type, because unboxing does not convert; a boxed
	/// int passed with Float throws InvalidCastException.
	/// </summary>
	public static ConfigVariable Create(string name, object value, ConfigVariableType type, ConfigVariableSource source, ConfigVariableFlags flags)
	{
		ConfigVariable variable = null;

		switch (type)
		{
		case ConfigVariableType.Bool:
			{
				variable = new BoolConfigVariable(name, (bool)value);
				break;
			}
		case ConfigVariableType.Int:
			{
				variable = new IntConfigVariable(name, (int)value);
				break;
			}
		case ConfigVariableType.String:
			{
				variable = new StringConfigVariable(name, (string)value);
				break;
			}
		case ConfigVariableType.Float:
			{
				variable = new FloatConfigVariable(name, (float)value);
				break;
			}
		case ConfigVariableType.VectorI2:
			{
				variable = new VectorI2ConfigVariable(name, (VectorI2)value);
				break;
			}
		case ConfigVariableType.Vector3:
			{
				variable = new Vector3ConfigVariable(name, (Vector3)value);
				break;
			}
		case ConfigVariableType.DateTime:
			{
				variable = new DateTimeConfigVariable(name, (DateTime)value);
				break;
			}
		// ConsoleCommand and _Count both land here.
		default:
			throw new Exception(string.Format("unrecognized config variable type {0}", type));
		}

		variable.Source = source;
		variable._flags = flags;
		return variable;
	}
}

/// <summary>
/// Generic implementation of ConfigVariable.
/// </summary>
public abstract class TypedConfigVariable<T> : ConfigVariable
{
	protected TypedConfigVariable(string name, T value, ConfigVariableType type) : base(type, name)
	{
		// A new variable starts dirty even though no setter has run yet.
		IsDirty = true;
		_value = value;
	}

	public T Value
	{
		get { return _value; }
		set 
		{ 
			// Setting a value equal to the current one, for example 3 on a variable already
			// holding 3, leaves the dirty flag alone and fires nothing.
			if (!Comparer.Equals(value, _value))
			{
				IsDirty = true;
				_value = value;
				FireChanges();
			}
		}
	}

	public override object ValueAsObject
	{
		get { return Value; }
		// A boxed value of another type throws InvalidCastException, which lets GameConfig's
		// loaders catch type mismatches.
		set { Value = (T)value; }
	}

	/// <summary>
	/// Converting a null variable throws NullReferenceException.
	/// </summary>
	public static implicit operator T(TypedConfigVariable<T> val)
	{
		return val.Value;
	}

	/// <summary>
	/// Being static, each closed type such as TypedConfigVariable&lt;int&gt; has one comparer
	/// shared by all its instances.
	/// </summary>
	static readonly EqualityComparer<T> Comparer = EqualityComparer<T>.Default;
	T _value;
}

public class FloatConfigVariable : TypedConfigVariable<float>
{
	public FloatConfigVariable(string name, float value) : base(name, value, ConfigVariableType.Float)
	{
	}
}

public class BoolConfigVariable : TypedConfigVariable<bool>
{
	public BoolConfigVariable(string name, bool value) : base(name, value, ConfigVariableType.Bool)
	{
	}
}

public class IntConfigVariable : TypedConfigVariable<int>
{
	public IntConfigVariable(string name, int value) : base(name, value, ConfigVariableType.Int)
	{
	}
}

public class DateTimeConfigVariable : TypedConfigVariable<DateTime>
{
	public DateTimeConfigVariable(string name, DateTime value) : base(name, value, ConfigVariableType.DateTime)
	{
	}
}

public class VectorI2ConfigVariable : TypedConfigVariable<VectorI2>
{
	public VectorI2ConfigVariable(string name, VectorI2 value) : base(name, value, ConfigVariableType.VectorI2)
	{
	}
}

public class Vector3ConfigVariable : TypedConfigVariable<Vector3>
{
	public Vector3ConfigVariable(string name, Vector3 value) : base(name, value, ConfigVariableType.Vector3)
	{
	}
}

public class StringConfigVariable : TypedConfigVariable<string>
{
	public StringConfigVariable(string name, string value) : base(name, value, ConfigVariableType.String)
	{
	}
}
