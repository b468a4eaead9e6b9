/// <summary>
/// The player command's result, as PlayerCommandResult implements it.
/// </summary>
public interface IPlayerCommandResult : Bolt.INetworkCommandData {
  UnityEngine.Vector3 Position { get; set; }
  UnityEngine.Vector3 Velocity { get; set; }
  float SwimHeight { get; set; }
  UnityEngine.Vector3 Euler { get; set; }
  int ParentTransformId { get; set; }
  int MotionType { get; set; }
}
