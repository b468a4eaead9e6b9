using Bolt;

/// <summary>
/// The networked state of an entity, as EntityState implements it.
/// </summary>
public interface IEntityState : Bolt.IState {
  NetworkTransform Transform { get; }
}
