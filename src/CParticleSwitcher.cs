/*
 * Plays a particle system only while the game time is between enableTime and disableTime. A
 * coroutine started on enable checks the time every five seconds and calls Play or Stop only when
 * the state changes. It ends when the game cleans up.
 */
using System.Collections;
using UnityEngine;
using ylands;

public class CParticleSwitcher : MonoBehaviour
{
    public ParticleSystem particleSystem;
    public YSunRelativeTime enableTime = new YSunRelativeTime(YSunRelativeTime.SunPhase.Sunset);
	public YSunRelativeTime disableTime = new YSunRelativeTime(YSunRelativeTime.SunPhase.Sunrise);

    private bool IsCoroutineRunning = false;

	void OnEnable()
	{
		StartCoroutine(CheckTimePeriodically());
	}

	private void OnDisable()
	{
        IsCoroutineRunning = false;
	}

    private IEnumerator CheckTimePeriodically()
    {
        // A coroutine that finds the flag already set exits at once.
        if (IsCoroutineRunning) {
            yield break;
        }

        // Random.Range with int arguments excludes the maximum, so the delay is 0 to 0.9 seconds.
        yield return YieldersUtil.WaitForSeconds(Random.Range(0, 10) * 0.1f);
        IsCoroutineRunning = true;

        // Playback starts at once; if the time is outside the range, the first check stops it.
        bool wasPlaying = true;
        particleSystem.Play(false);
        yield return YieldersUtil.EndOfFrame;
        while (true) {
            bool shouldPlay = CSingleton<CGameTimeManager>.Instance.IsCurrentTimeInRange(enableTime, disableTime);

            if (shouldPlay && !wasPlaying) {
                particleSystem.Play(false);
            } else if (!shouldPlay && wasPlaying) {
                particleSystem.Stop(false);
            }

            wasPlaying = shouldPlay;
            yield return YieldersUtil.WaitForSeconds(5);
            if (g.IsCleaningUp) { break; }
        }
        IsCoroutineRunning = false;
    }
}
