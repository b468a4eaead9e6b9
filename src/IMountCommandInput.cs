/// <summary>
/// The mount command's input, as MountCommandInput implements it.
/// </summary>
public interface IMountCommandInput : Bolt.INetworkCommandData {
}
