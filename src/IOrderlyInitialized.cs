/// <summary>
/// A system that the start-up sequence wakes in order (OIAwake) and tears down in reverse order (OIDestroy).
/// </summary>
public interface IOrderlyInitialized
{
	void OIAwake();
	void OIDestroy();
}
