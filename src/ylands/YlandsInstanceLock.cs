using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace ylands {
public static class YlandsInstanceLock {

	#if UNITY_STANDALONE_WIN
	[DllImport("YlandsInstanceLock")]
	private static extern int TryAcquireYlandsLock();
	#endif

	public static bool TryGetInstanceLock() {
		try {
		#if UNITY_STANDALONE_WIN
			return TryAcquireYlandsLock() == 1;
		#else
			return true;
		#endif
		} catch(Exception e) {
			Debug.LogException(e);
		}
		return true;
	}
}}
