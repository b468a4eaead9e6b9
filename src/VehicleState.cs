using UnityEngine;
using Bolt;


/// <summary>
/// The auto generated runtime implementation of the VehicleState state.
/// </summary>
internal class VehicleState : NetworkState, IVehicleState {
  
  public VehicleState() : base(VehicleState_Meta.Instance) {
  }
  
  public NetworkTransform Transform {
    get {
      // Like EntityState, this reads the transform from storage slot OffsetStorage.
      return Storage.Values[OffsetStorage].Transform;
    }
  }
  
}
