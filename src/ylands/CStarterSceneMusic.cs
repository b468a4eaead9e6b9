/*
 * Once the master mixer exists, sets the music volume from the music setting. It then plays one
 * randomly chosen day or night track on this object's AudioSource, choosing by the brightness of
 * the sun light's colour. Global audio is muted while the application is out of focus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    public class CStarterSceneMusic : MonoBehaviour
    {
        #region VARS
        private AudioSource m_AudioSource = null;
        public string[] m_DayMusicPath = null;
        public string[] m_NightMusicPath = null;
        public Light m_SunLight = null;
        private float m_StoredGlobAudListenerVol = 0.0f;
        #endregion VARS

        #region METHODS

        private IEnumerator Start()
        {
            while (CMasterMixer.Instance == null)
                yield return null;

            // Maps the setting v through t = log10((10v + 1) * 0.9), which Lerp clamps to 0..1.
            // For example, v = 1 gives t ≈ 0.996, almost the maximum, and v = 0 gives a negative
            // t, clamped to LowestVolDB.
            CMasterMixer.Instance.MasterMixer.SetFloat("MusicVol", Mathf.Lerp(CMasterMixer.Instance.LowestVolDB, CMasterMixer.MaxGroupVolumeMusic, Mathf.Log10(((CvarAudioMusicVolume.Value * 10.0f) + 1.0f) * 0.9f)));

            this.m_AudioSource = this.gameObject.GetComponent<AudioSource>();
            yield return YieldersUtil.WaitForSeconds(0.1f);

            float sunIntensity = CDayTimeColorizer.GetLuma(this.m_SunLight.color);
            // Night when the luma of the sun colour is below 0.3.
            bool isNight = (sunIntensity < 0.3f);

            // Stored as 1, so regaining focus before any focus loss restores full volume.
            this.m_StoredGlobAudListenerVol = 1.0f;
            string file = String.Empty;
            // Integer Random.Range excludes its upper bound, so the index runs 0..Length-1; each
            // array needs at least one entry.
            if (isNight)
                file = "Music/Night/" + this.m_NightMusicPath[UnityEngine.Random.Range(0, this.m_NightMusicPath.Length)];
            else
                file = "Music/Day/" + this.m_DayMusicPath[UnityEngine.Random.Range(0, this.m_DayMusicPath.Length)];


            AudioClip clip = Base.Assets.AssetManager.Instance.Load<AudioClip>(file);
            // A missing clip leaves the source silent without error.
            if (clip != null)
            {
                this.m_AudioSource.clip = clip;
                this.m_AudioSource.Play();
            }
        }

        private void OnApplicationFocus(bool focusGained)
        {
            if (focusGained == false)
            {
                this.m_StoredGlobAudListenerVol = AudioListener.volume;
                AudioListener.volume = 0.0f;
            }
            else
            {
                // Only a stored value of exactly 0 or 1 is restored; any other value, such as 0.5,
                // resets the listener to 1.
                if (this.m_StoredGlobAudListenerVol == 0.0f || this.m_StoredGlobAudListenerVol == 1.0f)
                    AudioListener.volume = this.m_StoredGlobAudListenerVol;
                else
                    AudioListener.volume = 1.0f;
            }
        }
        #endregion METHODS
    }
}
