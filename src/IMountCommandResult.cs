using UnityEngine;

/// <summary>
/// The mount command's result, as MountCommandResult implements it.
/// </summary>
public interface IMountCommandResult : Bolt.INetworkCommandData {
  Vector3 Position { get; set; }
  Vector3 Velocity { get; set; }
  float SwimHeight { get; set; }
  Vector3 Euler { get; set; }
  int SpeedCategoryIndex { get; set; }
  int MotionType { get; set; }
}
