using System;
using System.Reflection;

/// <summary>
/// Produces non-null placeholders where it can so settings editors have a value to show.
/// </summary>
public static class DefaultValueFactory
{
	/// Creates a default value instance for a specified type
	public static object Create(Type type)
	{
		// For value types, we return a real instance
		if (type.IsValueType)
			return Activator.CreateInstance(type);

		// For a string, return an empty string
		if (type == typeof(string))
			return string.Empty;

		// For an array, return an empty array of the same type
		if (type.IsArray)
			return EmptyArray.InstanceOfType(type.GetElementType());

		// Create and instance using an empty constructor
		ConstructorInfo defaultConstructor;

		// Types with no parameterless constructor, such as interfaces and abstract classes, fall
		// through to null.
		if ((defaultConstructor = ReflectionUtil.GetEmptyArgumentConstructor(type)) != null)
			return defaultConstructor.Invoke(null);

		return null;
	}
}
