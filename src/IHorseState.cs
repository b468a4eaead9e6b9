/// <summary>
/// The networked state of a horse, as HorseState implements it.
/// </summary>
public interface IHorseState : IAnimalState {
  System.Action OnJump { get; set; }
  bool Fall { get; }
  bool Swim { get; }
  bool Left { get; }
  bool Right { get; }
  bool Walk { get; }
  bool Trot { get; }
  bool Gallop { get; }
  System.Action OnCallReact { get; set; }
  bool Feed { get; }
  float Mishap { get; }
  System.Action OnBrake { get; set; }
}
