using System;

/// <summary>
/// The facets an entity prototype must have for this module or facet to be added to it.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RequiresPrototypeFacetsAttribute : Attribute
{
	public readonly Type[] Facets;

	public RequiresPrototypeFacetsAttribute(params Type[] facets)
	{
		Facets = facets;
	}
}
