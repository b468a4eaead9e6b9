/*
 * Plays a footstep sound at a game object's position. It spawns a temporary audio source with a
 * clip picked at random from a numbered set of loaded sounds, and the source destroys itself after
 * one second.
 */
using System;
using Base.Assets;
using UnityEngine;

public class CStepSound : MonoBehaviour
{
	public static void Play(GameObject source)
	{
		// No step sounds during the first second after startup.
		if (Time.realtimeSinceStartup < 1f)
		{
			return;
		}
		GameObject gameObject = new GameObject("StepSoundSoundSource");
		AudioSource audioSource = gameObject.AddComponent<AudioSource>();
		audioSource.volume = 0.3f;
		audioSource.minDistance = 1.5f;
		audioSource.maxDistance = 20f;
		AudioClip audioClip = CStepSound.GetAudioClip();
		audioSource.clip = audioClip;
		audioSource.transform.position = source.transform.position;
		audioSource.Play();
		UnityEngine.Object.Destroy(gameObject, 1f);
	}

	public static AudioClip GetAudioClip()
	{
		// The integer overload of Random.Range excludes its upper bound, so the path suffix is
		// walk_01 to walk_04.
		return AssetManager.Instance.Load("Sounds/Walksteps/walk_0" + UnityEngine.Random.Range(1, 5)) as AudioClip;
	}

	private const float c_MaxDistanceFromCameraSqr = 225f;

	private const float c_GenStepsVolume = 0.7f;
}
