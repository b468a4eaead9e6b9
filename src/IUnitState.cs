using Bolt;

/// <summary>
/// The networked state of a unit, as UnitState implements it.
/// </summary>
public interface IUnitState : Bolt.IState {
  NetworkTransform Transform { get; }
}
