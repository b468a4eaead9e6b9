using UnityEngine;
using Bolt;


/// <summary>
/// The auto generated runtime implementation of the EntityState state.
/// </summary>
internal class EntityState : NetworkState, IEntityState {
  
  public EntityState() : base(EntityState_Meta.Instance) {
  }
  
  public NetworkTransform Transform {
    get {
      // The transform is held in the first storage slot of this state, at OffsetStorage.
      return Storage.Values[OffsetStorage].Transform;
    }
  }
  
}
