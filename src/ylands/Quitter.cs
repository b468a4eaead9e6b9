/*
 * Quits from a coroutine on the ApplicationQuit instance: saves config and favorites, starts the
 * analytics flush, waits a bounded number of frames for the DRM time-log callback, waits for the
 * analytics coroutine, then quits outside the editor.
 */
using System;
using System.Collections;
using UnityEngine;
using ylands;

namespace ylands {
public static class Quitter {
	
	public static void Quit() {
		ApplicationQuit.Instance.StartCoroutine (QuitCoro(ApplicationQuit.Instance));
	}
	
	private static IEnumerator QuitCoro(MonoBehaviour coroHost) {
		GameConfig.Save ();
		CatalogFavorites.Save();
		
		// end analytics first, as it does essentially unrestricted request chaining
		Coroutine finalizeAnalyticsCoro = null;
		try {
			finalizeAnalyticsCoro = Analytics.ReportGameEndedAndFlushEventsAsync(coroHost);
		} catch (Exception e) {
			Debug.LogException(e);
		}
		
		Box<bool> bDone = Box.Create (false);
		Action onDrmTrialTimeLogged = () => {
			bDone.value = true;
		};
		var drm = DrmWatcher.Instance;
		drm.SendLogTimeBeforeQuit(onDrmTrialTimeLogged);
		
		int waitCounter = 200;
		// At most 201 frames: the counter is checked from 200 down to 0 before the post-decrement
		// stops the loop.
		while (!bDone.value && waitCounter-- >= 0) {
			yield return null;
		}
		
		yield return finalizeAnalyticsCoro;
		
		if (Application.isEditor) {
			// Application.Quit() doesn't work in unity editor
		} else {
			// quit for real
			ApplicationQuit.Instance.PermitQuit = true;
			Application.Quit ();
		}
	}
}
}
