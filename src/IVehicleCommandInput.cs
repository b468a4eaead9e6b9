/// <summary>
/// The vehicle command's input, as VehicleCommandInput implements it.
/// </summary>
public interface IVehicleCommandInput : Bolt.INetworkCommandData {
}
