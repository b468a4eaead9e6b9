using System;
using UnityEngine;

namespace ylands
{
	public static class Catch
	{
		/// Safely invokes the action callback. Ylands has problems with Async void methods throwing exceptions in another thread.
		public static void All(Action action)
		{
			try
			{
				// Every exception is logged and swallowed, so the caller never sees the failure.
				action();
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
		}
	}
}
