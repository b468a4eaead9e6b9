using System;
using ylands;

/// <summary>
/// Don't change this struct!
/// </summary>
[DataVersion(0)]
public struct YHoleActionPayload : IEquatable<YHoleActionPayload>
{
	// Edit this struct to add more fields
	public float Speed;
	public override bool Equals(object obj)
	{
		// Null or any other type, including DrillTunnelPayload, yields false; only a boxed
		// YHoleActionPayload is compared by Speed.
		if (obj is YHoleActionPayload)
		{
			return this.Equals((YHoleActionPayload)obj);
		}
		return false;
	}
	public bool Equals(YHoleActionPayload other)
	{
		return this.Speed == other.Speed;
	}
	public override int GetHashCode()
	{
		return this.Speed.GetHashCode();
	}
}
