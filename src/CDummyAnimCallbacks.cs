/*
 * Animation event receiver whose four handlers accept their calls and do nothing.
 */
using UnityEngine;

public class CDummyAnimCallbacks : MonoBehaviour
{
	public void OnSpecialEvent(string eventName)
	{
	}

	public void OnAnimationEnd()
	{
	}

	public void OnAnimEventSoundPlay(string eventName)
	{
	}

	public void HandleStep()
	{
	}
}
