using System;

/// <summary>
/// Editor options of a dictionary member.
/// </summary>
public class DictionaryEditorAttribute : EditorAttribute
{
	public bool CanEditValues;

	/// <summary>
	/// The field that adds an entry asks only for its key.
	/// </summary>
	public bool NoValueInAddField;

	public string ValueName;

	/// <summary>
	/// Entries are shown in a compact layout.
	/// </summary>
	public bool SlimStyle;
}
