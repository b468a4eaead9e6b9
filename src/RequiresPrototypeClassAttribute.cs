using System;

/// <summary>
/// The entity prototype class a facet can only be added to.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RequiresPrototypeClassAttribute : Attribute
{
	public readonly Type PrototypeClass;

	public RequiresPrototypeClassAttribute(Type prototypeClass)
	{
		PrototypeClass = prototypeClass;
	}
}
