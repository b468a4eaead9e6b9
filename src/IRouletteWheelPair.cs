/// <summary>
/// One choice of a roulette-wheel selection: its weight and what choosing it gives.
/// </summary>
public interface IRouletteWheelPair
{
	float Probability { get; }
	object TargetObject { get; }
}
