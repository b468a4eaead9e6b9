using System;
using ylands;

/// <summary>
/// Don't change this struct!
/// </summary>
[DataVersion(0)]
public struct DrillTunnelPayload : IEquatable<DrillTunnelPayload>
{
	// Edit this struct to add more fields
	public float Speed;
	public int Radius;
	public float StartingTime;
	public override bool Equals(object obj)
	{
		if (obj is DrillTunnelPayload)
		{
			return this.Equals((DrillTunnelPayload)obj);
		}
		return false;
	}
	public bool Equals(DrillTunnelPayload other)
	{
		return this.Speed == other.Speed && this.Radius == other.Radius && this.StartingTime == other.StartingTime;
	}
	/// <summary>
	/// Hashing Speed alone stays consistent with Equals, because equal payloads always share Speed;
	/// Radius and StartingTime only narrow equality.
	/// </summary>
	public override int GetHashCode()
	{
		return this.Speed.GetHashCode();
	}
}
