using System;

/// <summary>
/// Base of the serialization and editor attributes that can be aimed (by Target) at a part of the member's value,
/// such as the elements of an array or the keys of a dictionary, instead of the value itself.
/// </summary>
public abstract class RecursiveAttributeBase : Attribute
{
	public RAT Target;

	/// <summary>
	/// A copy of this attribute aimed at target.
	/// </summary>
	public RecursiveAttributeBase Retarget(RAT target)
	{
		var copy = (RecursiveAttributeBase)MemberwiseClone();
		copy.Target = target;
		return copy;
	}
}
