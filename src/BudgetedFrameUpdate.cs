using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Runs the registered updaters once a frame on the game thread (UpdateLoop calls
/// ProcessUpdates). They share one budget: its stopwatch starts when the frame's updates begin.
/// An updater that returns UpdateDone is dropped, the others run again next frame.
/// </summary>
public static class BudgetedFrameUpdate
{
	static readonly List<IBudgetedFrameUpdater> _updaters = new List<IBudgetedFrameUpdater>();
	static readonly List<IBudgetedFrameUpdater> _added = new List<IBudgetedFrameUpdater>();
	static readonly Stopwatch _stopwatch = new Stopwatch();
	static readonly FrameUpdateBudget _budget = new FrameUpdateBudget(_stopwatch);

	public static void Startup()
	{
		Teardown();
	}

	public static void Teardown()
	{
		_updaters.Clear();
		lock (_added)
		{
			_added.Clear();
		}
	}

	public static void AddUpdater(IBudgetedFrameUpdater updater)
	{
		_updaters.Add(updater);
	}

	/// <summary>
	/// For worker threads: the updater joins at the start of the next ProcessUpdates.
	/// </summary>
	public static void AddUpdaterFromAnyThread(IBudgetedFrameUpdater updater)
	{
		lock (_added)
		{
			_added.Add(updater);
		}
	}

	public static void ProcessUpdates()
	{
		lock (_added)
		{
			_updaters.AddRange(_added);
			_added.Clear();
		}
		_stopwatch.Reset();
		_stopwatch.Start();
		// Updaters added while this runs are in the list already and run this frame too.
		for (int i = 0; i < _updaters.Count; )
		{
			if (_updaters[i].Update(_budget) == BudgetedUpdateStatus.UpdateDone)
			{
				_updaters.RemoveAt(i);
			}
			else
			{
				i += 1;
			}
		}
		_stopwatch.Stop();
	}
}
