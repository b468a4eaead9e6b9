using System;

/// <summary>
/// Editor options of an array or list member.
/// </summary>
public class ArrayEditorAttribute : EditorAttribute
{
	public bool CollapseElements;
}
