using System;

namespace ylands
{
	/// <summary>
	/// Serializes a data definition (or the part of the value that Target names) as a reference to it instead of
	/// its contents.
	/// </summary>
	public class SerializeAsReferenceAttribute : SerializationBindingAttribute
	{
	}
}
