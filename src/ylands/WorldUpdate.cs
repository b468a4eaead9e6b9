/*
 * Reference-counted message for world changes; Dispatch passes it to the current dispatcher, and
 * subscribers are notified through WorldUpdateSubscription.
 */
using System;
using System.Runtime.CompilerServices;
using ylands.mp;

using Debug = UnityEngine.Debug;
using Profiler = UnityEngine.Profiling.Profiler;
namespace ylands {
public abstract class WorldUpdate : Message {

	protected int _refcount;

	protected WorldUpdate() { }

	public virtual bool UpdateClientState(ClientGameState state) {
		NotifyLocalListeners(state);
		return false;
	}

	public virtual void NotifyLocalListeners(ClientGameState state) {
		InvokeSubscribers();
	}

	protected void InvokeSubscribers() {
		try {
			WorldUpdateSubscription.InvokeSubscribers(this);
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}

	public virtual bool Filter(ServerToClientConnection connection) { return true; }
	public void Retain() { _refcount++; }
	/// <summary>
	/// Reaching zero calls OnReleased. For example, the server dispatcher retains once, retains
	/// once more per queued connection, then releases once, so two connections leave the count at
	/// 2.
	/// </summary>
	public void Release() { if (--_refcount <= 0) { OnReleased(); } }
	protected virtual void OnReleased() { }

	public static void Dispatch(WorldUpdate wu) {
		WorldUpdateDispatcher.CurrentDispatcher.Dispatch(wu);
	}
}
}
