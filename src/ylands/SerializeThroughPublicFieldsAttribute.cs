/*
 * A marker attribute with no data that may be placed on classes and structs.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using DBG = UnityEngine.Debug;

namespace ylands
{
	[AttributeUsage(
		  AttributeTargets.Class
		| AttributeTargets.Struct
	)]
	public class SerializeThroughPublicFieldsAttribute : Attribute {}
}
