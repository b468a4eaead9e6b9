using System;

/// <summary>
/// The name that editors show for a type.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Field)]
public sealed class EditorDisplayNameAttribute : Attribute
{
	public readonly string Name;

	public EditorDisplayNameAttribute(string name)
	{
		Name = name;
	}
}
