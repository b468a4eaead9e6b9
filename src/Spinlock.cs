using System.Threading;

/// <summary>
/// A lock that spins instead of sleeping, for very short critical sections. A value type: keep it in a field and
/// call it there, never on a copy. The default value is unlocked.
/// </summary>
public struct Spinlock
{
	public static readonly Spinlock INITILIZER = default(Spinlock);

	int _locked;

	public void Acquire()
	{
		var spin = new SpinWait();
		while (Interlocked.CompareExchange(ref _locked, 1, 0) != 0)
			spin.SpinOnce();
	}

	public void Release()
	{
		Interlocked.Exchange(ref _locked, 0);
	}
}
