using System.Diagnostics;

/// <summary>
/// Wraps a caller-owned stopwatch; the budget never starts or resets it.
/// </summary>
public class FrameUpdateBudget
{
	Stopwatch _timer;
	public FrameUpdateBudget(Stopwatch sw) { _timer = sw; }
	/// How much time is elapsed since the last yield to an Unity.
	public int ElapsedMilliseconds() { return (int)_timer.ElapsedMilliseconds; }
}
