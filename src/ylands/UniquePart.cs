/*
 * An attribute with no members; IsUnique checks for it on Boat_Part enum fields.
 */
using System;

namespace ylands
{
	public class UniquePart : Attribute
	{
	}
}
