using System;

/// <summary>
/// Edits a reference to a data definition (or the part of the value that Target names) with a picker.
/// </summary>
public class ReferenceEditorAttribute : EditorBindingAttribute
{
	/// <summary>
	/// The reference may be left empty.
	/// </summary>
	public bool Optional;

	/// <summary>
	/// The picker shows the icon of the referenced definition.
	/// </summary>
	public bool WithIcon = true;
}
