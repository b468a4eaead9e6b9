/// <summary>
/// The clocks of the current frame, set once per frame by the simulation: the unpaused real time, the world's real
/// time and its step, and the step of the world's game time (in game hours).
/// </summary>
public static class YTime
{
	public static float UnpausedReal { get; private set; }
	public static float Real { get; private set; }
	public static float RealDt { get; private set; }
	public static float GameDt { get; private set; }

	public static void Update(float unpausedReal, float unpausedRealDt, float real, float realDt, float gameHours, float gameDtHours)
	{
		UnpausedReal = unpausedReal;
		Real = real;
		RealDt = realDt;
		GameDt = gameDtHours;
	}
}
