/// <summary>
/// The empty player command's input, as EmptyPlayerCommandInput implements it.
/// </summary>
public interface IEmptyPlayerCommandInput : Bolt.INetworkCommandData {
}
