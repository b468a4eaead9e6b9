/*
 * Runs work behind the loading overlay: shows it, runs a coroutine or polls a condition each
 * frame, then hides it and invokes the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using ylands.gui;

namespace ylands {
public class TaskUtil{

	public static void RunSlowTask(IEnumerator coroutine, MonoBehaviour parentObject, Action callback) {
		parentObject.StartCoroutine(RunSlowTaskCoro(coroutine, parentObject, callback));
	}

	static IEnumerator RunSlowTaskCoro(IEnumerator coroutine, MonoBehaviour parentObject, Action callback) {
		UiLoadingOverlay.Instance.ActivateLoadingSignOverlayOnly();
		// Lets a frame finish before the task starts, so the overlay appears first.
		yield return YieldersUtil.EndOfFrame;
		
		yield return parentObject.StartCoroutine(coroutine); 
		
		UiLoadingOverlay.Instance.IsOverlayActive = false;
		callback();
	}

	public static IEnumerator RunSlowTaskCoro(Func<bool> taskCompleted, MonoBehaviour parentObject, Action callback) {
		UiLoadingOverlay.Instance.ActivateLoadingSignOverlayOnly();

		// Yields at least one frame before checking the condition.
		do {
			yield return null;
		} while(!taskCompleted());
		
		UiLoadingOverlay.Instance.IsOverlayActive = false;
		callback();
	}
}
}
