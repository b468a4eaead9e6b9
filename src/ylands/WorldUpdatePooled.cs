/*
 * Recycles world-update instances: each concrete type registers its own pool, released instances
 * return to it, Create reuses one from it, and Initialize empties every registered pool.
 */
using System.Collections;
using System.Collections.Generic;

namespace ylands {
static class WorldUpdatePool {
	public static List<IList> ToClear = new List<IList>();

	[ExecuteOnYlandSceneStartup]
	static void Initialize() {
		foreach (var pool in ToClear) {
			pool.Clear();
		}
	}
}


public abstract class PooledWorldUpdateBase<T> : WorldUpdate where T : PooledWorldUpdateBase<T>, new() {
	protected PooledWorldUpdateBase() {}
	static List<T> _pool = new List<T>();

	static PooledWorldUpdateBase() {
		WorldUpdatePool.ToClear.Add(_pool);
	}
	
	public static T Create() {
		T wu;
		if (_pool.Count > 1) {
			wu = _pool.Back();
			_pool.PopBack();
		} else wu = new T();
		return wu;
	}

	/// <summary>
	/// Resets the count so that a reused instance starts from zero.
	/// </summary>
	protected override void OnReleased() {
		_refcount = 0;
		_pool.Add((T) this);
	}	
}
}
