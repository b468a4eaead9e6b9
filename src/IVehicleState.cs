using Bolt;

/// <summary>
/// The networked state of a vehicle, as VehicleState implements it.
/// </summary>
public interface IVehicleState : Bolt.IState {
  NetworkTransform Transform { get; }
}
