/// <summary>
/// The empty player command's result, as EmptyPlayerCommandResult implements it.
/// </summary>
public interface IEmptyPlayerCommandResult : Bolt.INetworkCommandData {
}
