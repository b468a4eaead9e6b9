/// <summary>
/// The player command's input, as PlayerCommandInput implements it.
/// </summary>
public interface IPlayerCommandInput : Bolt.INetworkCommandData {
}
