using System;

/// <summary>
/// Marks a data definition class as serialized by the versioned XML codec; Version is the current version of its
/// format.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
public sealed class DataVersionAttribute : Attribute
{
	public readonly int Version;

	public DataVersionAttribute(int version)
	{
		Version = version;
	}

	/// <summary>
	/// The version declared on the type, or null when it has none.
	/// </summary>
	public static int? VersionOf(Type type)
	{
		var attributes = type.GetCustomAttributes(typeof(DataVersionAttribute), false);
		if (attributes.Length == 0)
			return null;
		return ((DataVersionAttribute)attributes[0]).Version;
	}
}
