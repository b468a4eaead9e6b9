/*
 * Value-type payload holding two float settings, with field-by-field equality and a hash combining
 * both fields.
 */
using System;
using UnityEngine;

namespace ylands{
[DataVersion(0)] public struct YDestroyAllInSpherePayload : IEquatable<YDestroyAllInSpherePayload> {

  [Editor(Description="Now just raycasting. Radius is not used!!!")]
  public float SphereRadius;

  public float SphereCastRange;

	public override bool Equals (object obj)
	{
		if (obj is YDestroyAllInSpherePayload) {
			return Equals((YDestroyAllInSpherePayload)obj);
		}
		return false;
	}

	public bool Equals (YDestroyAllInSpherePayload other)
	{
    // Fields compare with float ==, so a payload holding NaN is unequal even to itself.
    return
			SphereRadius == other.SphereRadius &&
			SphereCastRange == other.SphereCastRange;
	}

	public override int GetHashCode ()
	{
		return
			SphereRadius.GetHashCode() ^
			~SphereCastRange.GetHashCode();
	}
}
} //end of namespace ylands
