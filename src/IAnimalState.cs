/// <summary>
/// The networked state of an animal, as AnimalState implements it.
/// </summary>
public interface IAnimalState : IUnitState {
  float Speed { get; }
  bool Attack1 { get; }
  bool Attack2 { get; }
  bool Death { get; }
  float Idle { get; }
  bool Aware { get; }
  bool Attack3 { get; }
  bool Sleep { get; }
}
