using System;
using System.Runtime.CompilerServices;

/// <summary>
/// Base of a game setting declared as a class: the class's static constructor calls Setup with the setting's name
/// and default. GameConfig finds every such class at start-up (through _Create) and layers the stored, ini and
/// command-line values over the default.
/// </summary>
public abstract class CvarBase<T, TSelf> where TSelf : CvarBase<T, TSelf>
{
	static TypedConfigVariable<T> _variable;

	/// <summary>
	/// Called at the end of Setup.
	/// </summary>
	protected static Action OnInitialized;

	/// <summary>
	/// The setting's variable; created by TSelf's static constructor on first use.
	/// </summary>
	public static TypedConfigVariable<T> Variable
	{
		get
		{
			if (_variable == null)
				RuntimeHelpers.RunClassConstructor(typeof(TSelf).TypeHandle);
			return _variable;
		}
	}

	/// <summary>
	/// Declares the setting. A persistent setting (the default; debug settings pass false) is saved to the user config
	/// and listed in the argument help.
	/// </summary>
	protected static void Setup(string name, T defaultValue, bool persistent = true, bool networkProtected = false, bool validOnlyInEditor = false)
	{
		var flags = ConfigVariableFlags.ConsoleEditable;
		if (persistent)
			flags |= ConfigVariableFlags.SaveToUserConfig | ConfigVariableFlags.ShowInArgumentHelp;
		_variable = TypedConfigVariable.Create(name, defaultValue, ConfigVariableSource.Default, flags);
		if (OnInitialized != null)
			OnInitialized();
	}

	/// <summary>
	/// GameConfig's entry point: the setting's variable.
	/// </summary>
	public static ConfigVariable _Create()
	{
		return Variable;
	}

	public static T Value
	{
		get { return Variable.Value; }
		set { Variable.Value = value; }
	}

	public static string Name
	{
		get { return Variable.Name; }
	}

	public static event Action ChangeListener
	{
		add { Variable.ChangeListener += value; }
		remove { Variable.ChangeListener -= value; }
	}

	/// <summary>
	/// Adds the listener and calls it once for the current value.
	/// </summary>
	public static void AddAndExecuteChangeListener(Action listener)
	{
		ChangeListener += listener;
		listener();
	}
}
