/*
 * Keeps the preloader music object alive across scene loads, sets the music mixer volume once the
 * mixer singleton exists, then checks the active scene once per second. Past build index 1 it
 * destroys itself; at index 1, once its own audio has stopped, it enables the MusicPlayer's
 * CStarterSceneMusic and then destroys itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ylands
{
	public class CPreloaderMusic : MonoBehaviour
	{
		private AudioSource m_AudioSource;
		
		private void Awake()
		{
			m_AudioSource = GetComponent<AudioSource>();
			DontDestroyOnLoad(gameObject);
			DontDestroyOnLoad(this);
		}

		IEnumerator Start()
		{
			while (CMasterMixer.Instance == null)
				yield return null;

			// Maps the saved volume onto a log curve between the lowest and highest music levels:
			// a value of 1 gives Log10(9.9), about 0.996, so nearly full, and 0 gives Log10(0.9),
			// a negative value that Lerp clamps to the lowest level.
			CMasterMixer.Instance.MasterMixer.SetFloat("MusicVol", Mathf.Lerp(CMasterMixer.Instance.LowestVolDB, CMasterMixer.MaxGroupVolumeMusic, Mathf.Log10((CvarAudioMusicVolume.Value * 10 + 1) * 0.9f)));
		
			while (true)
			{
				yield return YieldersUtil.WaitForSeconds(1);

				Scene scene = SceneManager.GetActiveScene();

				if (scene.buildIndex > 1)
				{
					Destroy(gameObject);
				}
				else if (scene.buildIndex == 1 && (!m_AudioSource.isPlaying))
				{
					// If no MusicPlayer exists yet, the check repeats a second later.
					GameObject musicPlayer = GameObject.Find("MusicPlayer");
					if (musicPlayer)
					{
						musicPlayer.GetComponent<CStarterSceneMusic>().enabled = true;
						Destroy(gameObject);
					}
				}
			}

		}
	}
}
