/// <summary>
/// The networked state of a seagull, as SeagullState implements it.
/// </summary>
public interface ISeagullState : IAnimalState {
  bool Fly { get; }
}
