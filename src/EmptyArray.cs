using System;

/// <summary>
/// The shared empty arrays of EmptyArray&lt;T&gt; for element types known only at run time.
/// </summary>
public static class EmptyArray
{
	public static Array InstanceOfType(Type elementType)
	{
		return (Array)typeof(EmptyArray<>).MakeGenericType(elementType).GetField("Instance").GetValue(null);
	}
}
