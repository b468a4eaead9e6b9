using UnityEngine;

/// <summary>
/// The vehicle command's result, as VehicleCommandResult implements it.
/// </summary>
public interface IVehicleCommandResult : Bolt.INetworkCommandData {
  Vector3 Position { get; set; }
  Vector3 Velocity { get; set; }
  float SwimHeight { get; set; }
  Vector3 Euler { get; set; }
}
