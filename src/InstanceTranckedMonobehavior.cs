using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps track of the currently enabled instances of a behavior.
/// </summary>
/// <typeparam name="T">Type of this behavior.</typeparam>
public abstract class InstanceTranckedMonobehavior<T> : MonoBehaviour
	where T : InstanceTranckedMonobehavior<T> {
	/// <summary>
	/// -1 marks an instance that is not in the list, so a repeated OnDisable does nothing.
	/// </summary>
	protected int _enabledListIndex = -1;
	protected static List<T> _enabledInstances = new List<T>();

	protected void OnEnable() {
		_enabledListIndex = _enabledInstances.Count;
		_enabledInstances.Add((T)this);
	}

	protected void OnDisable() {
		int removedIndex = _enabledListIndex;
		if (removedIndex >= 0) {
			_enabledInstances.RemoveAtViaEndSwap(_enabledListIndex);
			_enabledListIndex = -1;
			// After the removal, whatever now sits at removedIndex gets its stored index
			// corrected. When the removed entry was last, Count equals removedIndex and nothing is
			// updated.
			if (_enabledInstances.Count > removedIndex) {
				_enabledInstances[removedIndex]._enabledListIndex = removedIndex;
			}

		}
	}
}
