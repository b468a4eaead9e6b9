/*
 * Routes world updates to typed subscribers by message type code. Each code maps to a holder of
 * Action<T> callbacks plus an untyped invoker that casts the update back to T, so
 * InvokeSubscribers can call it knowing only the code.
 */
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

namespace ylands {
public static class WorldUpdateSubscription {
	class Holder<T> where T : WorldUpdate {
		/// <summary>
		/// Starts with an empty handler, so invoking stays valid after every subscriber has been
		/// removed.
		/// </summary>
		public Action<T> Subscriptions = _ => {};
		public Action<WorldUpdate> Invoke;
		public Holder() {
			Invoke = wu => Subscriptions((T) wu);
		}		
		public void Add(Action<T> action) {
			Subscriptions += action;
		}
		public void Remove(Action<T> action) {
			Subscriptions -= action;
		}
	}

	struct HolderAndDelegate {
		public Object Holder;
		public Action<WorldUpdate> Invocator;
	}

	static IntMap<HolderAndDelegate> _codeToCallbacks
		= new IntMap<HolderAndDelegate>();

	public static Action _clearHandlers;

	public static void Subscribe<T>(Action<T> subscriber) where T : WorldUpdate {
		// T must be a concrete message type; abstract types get no code, so the lookup throws.
		int i = _codeToCallbacks.FindOrCreateDefault(Message.GetMessageTypeCode(typeof(T)));
		var holder = (Holder<T>)null;
		if (_codeToCallbacks.Entries[i].Value.Holder == null) {
			holder = new Holder<T>();
			_codeToCallbacks.Entries[i].Value.Holder = holder;
		} else {
			// Each code belongs to exactly one type, so an existing holder here is a Holder<T>.
			holder = (Holder<T>) _codeToCallbacks.Entries[i].Value.Holder;
		}
		holder.Add(subscriber);
		_codeToCallbacks.Entries[i].Value.Invocator = holder.Invoke;
	}
    
	public static void Unsubscribe<T>(Action<T> subscriber) where T : WorldUpdate {
		HolderAndDelegate value;
		if (_codeToCallbacks.TryGetValue(Message.GetMessageTypeCode(typeof (T)), out value)) {
			((Holder<T>)value.Holder).Remove(subscriber);
		}
	}

	public static void InvokeSubscribers(WorldUpdate wu) {
		int i = _codeToCallbacks.Find(wu.MessageTypeCode);
		if (i > 0) _codeToCallbacks.Entries[i].Value.Invocator.Invoke(wu);
	}

	public static void ClearAllSubscribers () {
		if (_clearHandlers != null) {
			_clearHandlers ();
			_clearHandlers = null;
		}
		_codeToCallbacks = new IntMap<HolderAndDelegate>();
	}
}
}
