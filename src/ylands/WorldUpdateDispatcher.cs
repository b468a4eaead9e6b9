using System.Collections.Generic;
using ylands.mp;
using Debug = UnityEngine.Debug;

namespace ylands {
/**
 * Interface class used for sending world updates. The default one is directly server->client sender/
 * on the local/server machine is whatever you would expect.
 */
public abstract class WorldUpdateDispatcher {

	public static WorldUpdateDispatcher CurrentDispatcher { get { return _current; } set { _current = value; } }

	/// <summary>
	/// Saves the current dispatcher so PopCurrent can restore it. Push and Pop calls must pair up.
	/// The stack only exists after ClearDispatchers has run.
	/// </summary>
	public static void PushCurrent(WorldUpdateDispatcher sink) {
		_dispatcherStack.Push(_current);
		_current = sink;
	}

	public static void PopCurrent() {
		// Popping an empty stack is logged and leaves the current dispatcher in place.
		if (_dispatcherStack.Count > 0) {
			_current = _dispatcherStack.Pop();
		} else {
			Debug.LogError("no sink to pop");
		}
	}

	public abstract void Dispatch(WorldUpdate wu);

	public static void ClearDispatchers() {
		_current = null;
		_dispatcherStack = new Stack<WorldUpdateDispatcher>();
	}

	static WorldUpdateDispatcher _current;
	static Stack<WorldUpdateDispatcher> _dispatcherStack;
}




/**
 * Here you can filter world updates (or do whatever you need)
 */
public sealed class ServerWorldUpdateDispatcher : WorldUpdateDispatcher {
	public List<ServerToClientConnection> Connections;

	public override void Dispatch(WorldUpdate wu) {
		// A temporary hold keeps the count above zero while connections are visited, and the
		// Release after the loop drops it. Starting from 0 with no accepting connection, the count
		// goes 1 then 0 and OnReleased runs. With two accepting connections it ends at 2.
		wu.Retain();
		foreach (var conn in Connections) {
			if (!conn.ReceiveWorldUpdates || !wu.Filter(conn)) continue;
			// Each queue owns one reference to the update.
			wu.Retain();
			conn.WorldUpdates.Enqueue(wu);
		}
		wu.Release();
	}
}

/**
 * Used when dry-running a snapshot update.
 */
public sealed class EmptyWorldUpdateDispatcher : WorldUpdateDispatcher {

	public static readonly WorldUpdateDispatcher Instance = new EmptyWorldUpdateDispatcher();
	public EmptyWorldUpdateDispatcher() {}
	public override void Dispatch(WorldUpdate wu) {
		// In a dry run the update is only released, never applied.
		wu.Release();
		if (g.IsClient) {
			Debug.LogError("firing wus on client: " + wu.GetType().Name);
		}
	}
}

/**
 * Used for singleplayer while running.
 */
public sealed class LocalUpdateDispatcher : WorldUpdateDispatcher {

	public static readonly WorldUpdateDispatcher Instance = new LocalUpdateDispatcher();
	public LocalUpdateDispatcher() {}
	public override void Dispatch(WorldUpdate wu) {
		// The master queues the update into local state with its own reference. Other machines
		// notify listeners immediately and then release.
		if (g.IsMaster) {
			wu.Retain();
			g.LocalState.AddWorldUpdate(wu);
		} else {
			wu.NotifyLocalListeners(g.LocalState);
			wu.Release();
		}
	}
}
}
