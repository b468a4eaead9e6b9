/*
 * Plays background music through the AudioSource on this object once the game starts outside
 * Genesys. OnStartedPlaying refreshes CMusicTracks and launches MusicLoop, which waits, then loads
 * and plays the next clip of the type matching the time of day (or ANY). The loop fades the clip
 * out when it ends or the day period flips, unloads it, and waits again. The music volume cvar is
 * mapped onto the mixer's MusicVol parameter using the maxima captured by CMasterMixer.
 */
namespace ylands
{
    using System;
    using System.Collections;
    using UnityEngine;
    using ylands.gui;

    public class CMusicManager : CSingleton<CMusicManager>
    {
        public const float DEFAULT_VOLUME = 0.65f;
        private const float DELAY_BETWEEN_TRACKS_MIN = 6f;
        private const float DELAY_BETWEEN_TRACKS_MAX = 360f;
        /// <summary>
        /// The equal bounds make the first wait a fixed 5 s. Later gaps are random between 6 and
        /// 360 s.
        /// </summary>
        private const float INITIAL_DELAY_MIN = 5f;
        private const float INITIAL_DELAY_MAX = 5f;
        private const float AUDIO_SOURCE_VOL_MAX = 0.2f;
        private AudioSource m_AudioSource;
        private CMusicTracks.ETrackType m_currentTrackType;
        private bool m_AnyTrackModeActive;
        private bool m_Log;

        private void Awake()
        {
            // Listeners are attached only when SingletonInit returns true, and OnDestroy detaches
            // them only when SingletonDestroy does, which keeps the pairs balanced.
            if (base.SingletonInit(this, true, true))
            {
                this.m_AudioSource = base.GetComponent<AudioSource>();
                g.OnStartedPlaying += new Action(this.OnStartedPlaying);
                CvarAudioCustomTracksEnabled.ChangeListener += new Action(CMusicTracks.RefreshTracks);
                CvarAudioMusicVolume.AddAndExecuteChangeListener(new Action(this.OnMusicVolumeChanged));
            }
        }

        private IEnumerator MusicLoop()
        {
            bool isFirstTrack = true;
            // Holds the loop while the scenario start screen is open. The null checks run once,
            // before this wait.
            if ((gui.g.YCanvasGUI != null) && (gui.g.YCanvasGUI.ScenarioStartScreenPanel != null))
            {
                while (gui.g.YCanvasGUI.ScenarioStartScreenPanel.IsActive)
                {
                    yield return null;
                }
            }
            while (true)
            {
                if (isFirstTrack)
                {
                    yield return YieldersUtil.WaitForSeconds(UnityEngine.Random.Range(INITIAL_DELAY_MIN, INITIAL_DELAY_MAX));
                }
                else
                {
                    yield return YieldersUtil.WaitForSeconds(UnityEngine.Random.Range(DELAY_BETWEEN_TRACKS_MIN, DELAY_BETWEEN_TRACKS_MAX));
                }
                // A track is skipped when no time manager exists or fewer than 180 real seconds
                // remain before the next period, because a period change can switch the track type
                // and cut the track. isFirstTrack stays true, so the retry waits 5 s again.
                if ((CSingleton<CGameTimeManager>.Instance == null) || (CSingleton<CGameTimeManager>.Instance.timeTillNextPeriodReal < 180f))
                {
                    continue;
                }
                isFirstTrack = false;
                if (g.IsCleaningUp)
                {
                    break;
                }
                this.m_currentTrackType = this.GetTrackTypeForCurrTime();
                CMusicTracks.SwitchToNextClip(this.m_currentTrackType);
                // Polls every frame until CMusicTracks reports the clip as loaded. It also keeps
                // waiting while cleanup is in progress.
                while (!CMusicTracks.IsClipLoaded || g.IsCleaningUp)
                {
                    yield return null;
                }
                if (this.m_Log)
                {
                    Debug.Log("<color=yellow>curr clip :</color> " + CMusicTracks.CurrentClip);
                }
                this.m_AudioSource.clip = CMusicTracks.CurrentClip;
                // When there is no clip for this type, the loop pauses 5 s and returns to the top,
                // where the 6–360 s gap applies before the next attempt.
                if (this.m_AudioSource.clip == null)
                {
                    yield return YieldersUtil.WaitForSeconds(5f);
                    if (this.m_Log)
                    {
                        Debug.Log("<color=yellow>No clip found for track type</color> " + this.m_currentTrackType);
                    }
                    continue;
                }
                yield return YieldersUtil.WaitForSeconds(1f);
                if (this.m_Log)
                {
                    Debug.Log("<color=yellow>Playing </color>" + this.m_AudioSource.clip + " type " + this.m_currentTrackType);
                }
                this.m_AudioSource.Play();
                while (true)
                {
                    yield return YieldersUtil.WaitForSeconds(0.25f);
                    // Checked every 0.25 s: a finished clip or a switch between DAY and NIGHT ends
                    // playback. In ANY mode only the clip ending does.
                    if (!this.m_AudioSource.isPlaying || (this.m_currentTrackType != this.GetTrackTypeForCurrTime()))
                    {
                        break;
                    }
                }
                float origVolume = this.m_AudioSource.volume;
                while (this.m_AudioSource.isPlaying && (this.m_AudioSource.volume > 0f))
                {
                    // Fades linearly at one volume unit per 3 s, so a source at 1.0 takes about 3
                    // s and one at 0.5 about 1.5 s. The fade stops early if playback ends on its
                    // own.
                    this.m_AudioSource.volume -= Time.deltaTime / 3f;
                    yield return null;
                }
                this.m_AudioSource.volume = origVolume;
                this.m_AudioSource.Stop();
                if (this.m_Log)
                {
                    Debug.Log("<color=yellow>Track stoppped</color>");
                }
                yield return null;
                // The clip reference is dropped before UnloadUnusedAssets, so this source no
                // longer references the finished clip.
                this.m_AudioSource.clip = null;
                Resources.UnloadUnusedAssets();
            }
        }

        private void OnDestroy()
        {
            if (base.SingletonDestroy())
            {
                g.OnStartedPlaying -= new Action(this.OnStartedPlaying);
                CvarAudioMusicVolume.ChangeListener -= new Action(this.OnMusicVolumeChanged);
                CvarAudioCustomTracksEnabled.ChangeListener -= new Action(CMusicTracks.RefreshTracks);
            }
        }

        private void OnMusicVolumeChanged()
        {
            this.Volume = CvarAudioMusicVolume.Value;
        }

        private void OnStartedPlaying()
        {
            if (!gui.g.InGenesys)
            {
                this.InitMusic();
            }
        }

        private CMusicTracks.ETrackType GetTrackTypeForCurrTime()
        {
            // ANY mode overrides the day period. Otherwise only a period named Night gives NIGHT;
            // every other case, including a missing time manager, gives DAY.
            if (this.m_AnyTrackModeActive)
            {
                return CMusicTracks.ETrackType.ANY;
            }
            if (((CSingleton<CGameTimeManager>.Instance != null) && (CSingleton<CGameTimeManager>.Instance.currentDayPeriod != null)) && (CSingleton<CGameTimeManager>.Instance.currentDayPeriod.m_IntName == "Night"))
            {
                return CMusicTracks.ETrackType.NIGHT;
            }
            return CMusicTracks.ETrackType.DAY;
        }

        private void InitMusic()
        {
            CMusicTracks.RefreshTracks();
            this.m_AnyTrackModeActive = CMusicTracks.AnyTrackModeActive;
            // Each call starts another MusicLoop coroutine alongside any that are already running.
            base.StartCoroutine(this.MusicLoop());
        }

        private void Start()
        {
        }

        public float Volume
        {
            set
            {
                // A value of 0 goes to -80 dB. Other values use the same log mapping as
                // CMasterMixer; the 0.65 default gives t≈0.829. This needs CMasterMixer.Instance
                // to exist and its MaxGroupVolumeMusic to have been captured.
                if (value == 0f)
                {
                    CSingleton<CMasterMixer>.Instance.MasterMixer.SetFloat("MusicVol", -80f);
                }
                else
                {
                    CSingleton<CMasterMixer>.Instance.MasterMixer.SetFloat("MusicVol", Mathf.Lerp(CSingleton<CMasterMixer>.Instance.LowestVolDB, CMasterMixer.MaxGroupVolumeMusic, Mathf.Log10(((value * 10f) + 1f) * 0.9f)));
                }
            }
        }
    }
}
