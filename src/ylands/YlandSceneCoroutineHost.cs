/*
 * Runs coroutines on the scene's single host component, so callers need no MonoBehaviour of their
 * own. When no host exists, it logs an error and returns null instead of starting anything.
 */
using System.Collections;
using UnityEngine;

namespace ylands
{
	internal class YlandSceneCoroutineHost : CSystemComponentBase<YlandSceneCoroutineHost>
	{
		public static Coroutine Start(IEnumerator coro)
		{
			// Unity's overloaded bool test also treats a destroyed host as absent.
			if (!CSingleton<YlandSceneCoroutineHost>.Instance)
			{
				Debug.LogErrorFormat("can't start coroutine since {0} is not created", new object[]
				{
					typeof(YlandSceneCoroutineHost).Name
				});
				return null;
			}
			return CSingleton<YlandSceneCoroutineHost>.Instance.StartCoroutine(coro);
		}
	}
}
