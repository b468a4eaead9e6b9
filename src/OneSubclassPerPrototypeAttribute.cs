using System;

/// <summary>
/// An entity prototype may hold at most one subclass of the given base.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class OneSubclassPerPrototypeAttribute : Attribute
{
	public readonly Type BaseType;

	public OneSubclassPerPrototypeAttribute(Type baseType)
	{
		BaseType = baseType;
	}
}
