using UnityEngine;
using System.Collections;

namespace ylands
{
    public class CAmbientSoundSource : MonoBehaviour
    {
        /// <summary>
        /// The blend window is 3600 time units of timeTillNextPeriod; with 900 left,
        /// m_BledingDonePerc is 1 - 900/3600 = 0.75.
        /// </summary>
        private const float TIME_PERIOD_BLEND_DURATION = 60f * 60f;
        public AudioSource[] m_AudioSources = new AudioSource[2];
        private float[] m_BaseVolume = new float[2];

        private AmbientAudio m_AmbientAudio;
        private bool m_IsActive = true;

        // Day period dependant control
        private int m_SndSourcePlayingCurrentIdx = 0;
        private int m_SndSourceFadingInFollowingIdx;
        private float m_CurrentDistVolumeFactor;
        private float m_TargetDistVolumeFactor;
        private bool m_DistVolumeFactorChangeActive;

        // Day period management/blending
        private CGameTimeManager.CDayPeriod m_CurrDayPeriod;
        private float m_CurrentPeriodTrackBaseVol = 1f; // handles fade in of the track
        private bool m_BlendingActive;
        private float m_BledingDonePerc;
        private Coroutine _fadeInCoro;

        public void Init(AmbientAudio ambientAudio)
        {
            GameObject soundSourcePrefab = GameObject.Find("Audio/DefaultEnviroAmbSoundSource");

            m_AmbientAudio = ambientAudio;
            name = "AmbAudio_" + ambientAudio.Name;

            // create sound source child objects
            for (int i = 0; i < m_AudioSources.Length; i++)
            {
                GameObject soundSource = Object.Instantiate(soundSourcePrefab);
                soundSource.name = "AudioSource_" + i;
                soundSource.transform.parent = gameObject.transform;
                soundSource.transform.localPosition = Vector3.zero;
                m_AudioSources[i] = soundSource.GetComponent<AudioSource>();

                CAudioManager.SetAudioSourceBasedOnType(m_AudioSources[i], ESoundType.AmbientSound);
            }

            Deactivate();
        }

        private void Start()
        {
            StartCoroutine(TimePresetChangeCheck());
        }

        // This is the locic for switching the loops based on current day period!
        private IEnumerator TimePresetChangeCheck()
        {
            CGameTimeManager gt = CGameTimeManager.Instance;
            bool followingPeriodTrackValid = false;
            float followingPeriodTrackBaseVol = 1f;
            // The loop runs every frame until cleanup. While inactive it only waits, so the period
            // and blend state stay as Deactivate left them.
            while (!g.IsCleaningUp)
            {
                if (!m_IsActive)
                {
                    yield return null;
                    continue;
                }

                // Init/spwanTime, and time change notification
                if (m_CurrDayPeriod != gt.currentDayPeriod)
                {
                    if (_fadeInCoro != null)
                    {
                        StopCoroutine(_fadeInCoro);
                        _fadeInCoro = null;
                    }
                    // Day period has changed (or initing) - update audio (switch, start blending)
                    bool blendWasActive = m_BlendingActive;

                    if (m_BlendingActive)
	                    // VERY UNLIKELY (blending quite long, game day quite mininall)
	                    // This is ugly as blending would start completelly from scratch without waiting for playing source to reach certaing volume.
                        // however edge cases are edge cases - such a mess can happen just in development mode when time is changed manually
                    {
                        // A blend was still running when the period changed. The old track is cut
                        // at once and the follower becomes current, with no wait for it to reach
                        // full volume.
                        _StopTrack(m_SndSourcePlayingCurrentIdx);   // old track is off (at this moment after period change looping fading one get here as the one playing)
                        // swap order of playing sounds (ponit in time - follower becomes master)
                        m_SndSourcePlayingCurrentIdx = m_SndSourceFadingInFollowingIdx;
                        m_BlendingActive = false;
                        // from now current track is the "next" one - the track which is fading in will get in if()
                    }

                    // Check/init current track
                    if (AudioGetCurrentAudioClip())
                    {
                        if (AnySourcePlays())
                        {
                            // The current track is already audible, so its base volume becomes the
                            // starting level for the next blend and no jump is heard.
                            m_CurrentPeriodTrackBaseVol = m_BaseVolume[m_SndSourcePlayingCurrentIdx];

                        }
                        else
                        {
                            // Nothing is playing, so the base starts at 0 and rises to 1 over
                            // about two seconds.
                            m_CurrentPeriodTrackBaseVol = 0f;
                            _fadeInCoro = StartCoroutine(FadeInCurrPeriodTraBaseVol());
                        }
                    }

                    // Note we call preset's methods, which might be inherited (Get will take
                    // the value from the last period if something undefined)
                    AudioClip nextDayPeriodTrack = AudioGetNextAudioClip();
                    followingPeriodTrackValid = nextDayPeriodTrack != null;

                    if (followingPeriodTrackValid)
	                    // fade will be done by Time fade that blends sounds this change
                    {
                        followingPeriodTrackBaseVol = 1f;
                    }

                    // The period is stored before the tracks start. Deactivate sets it to null,
                    // and that forces this branch to run again on the next activation.
                    m_CurrDayPeriod = gt.currentDayPeriod;

                    if (!AnySourcePlays())
                    {
                        // When a blend ran, the follower is now the current track and keeps
                        // playing, so only a non-blended change restarts the track.
                        StartAmbient(AudioGetCurrentAudioClip());	// Start Simple
                    }
                    else if (!blendWasActive)
                    {
                        _StopTrack(m_SndSourcePlayingCurrentIdx);	// period change - stop old cos no blending
                        StartAmbient(AudioGetCurrentAudioClip());
                    }


                }

                // this is done continuosly because it needs to know about changes of time
                if (followingPeriodTrackValid && AnySourcePlays())
                {
                    // check blending part

                    float timeTillNextPeriod = CSingleton<CGameTimeManager>.Instance.timeTillNextPeriod;
                    if (timeTillNextPeriod < TIME_PERIOD_BLEND_DURATION)
                    {
                        // The blend takes over the current track's volume, so a running fade-in
                        // must stop or it would keep changing the start point of the Lerp.
                        if (_fadeInCoro != null)
                        {
                            StopCoroutine(_fadeInCoro);
                            _fadeInCoro = null;
                        } 

                        // Blending track starting condition
                        if (!m_BlendingActive)
                        {
                            StartAmbient(AudioGetNextAudioClip());
                        }

                        m_BlendingActive = true;

                        // Goes from 0 to 1 as the period end approaches. The old track gets
                        // Lerp(base, 0, p) and the follower gets Lerp(0, 1, p), so at p = 0.75
                        // with base 1 they sit at 0.25 and 0.75.
                        m_BledingDonePerc = 1f - timeTillNextPeriod / TIME_PERIOD_BLEND_DURATION;

                        // Note that ideally we would be watching for fading out playing track
                        // and the one
                        _SetVolume(m_SndSourcePlayingCurrentIdx, Mathf.Lerp(m_CurrentPeriodTrackBaseVol, 0, m_BledingDonePerc));
                        _SetVolume(m_SndSourceFadingInFollowingIdx, Mathf.Lerp(0, followingPeriodTrackBaseVol, m_BledingDonePerc));
                    }

                }
                yield return null;
            }
        }

        IEnumerator FadeInCurrPeriodTraBaseVol()
        {
            while (m_CurrentPeriodTrackBaseVol < 1f)
            {
                // Rises by 0.5 per second, so the fade from 0 to 1 takes about 2 seconds. The
                // value is clamped to 1 after the loop.
                m_CurrentPeriodTrackBaseVol += Time.deltaTime / 2f;
                yield return null;
            }
            m_CurrentPeriodTrackBaseVol = 1f;
        }

        private bool AnySourcePlays()
        {
            return m_AudioSources[0].isPlaying || m_AudioSources[1].isPlaying;
        }

        // SIMPLE START - set everything if stopped, update "fading out"
        // source if same sound overlaps only
        void StartAmbient(AudioClip clip)
        {
            // Both sources are already busy, so no free slot exists for a new clip and the request
            // is dropped.
            if (m_AudioSources[0].isPlaying && m_AudioSources[1].isPlaying)
                return; // should not happen

            if (!AnySourcePlays())
            {
                _StartTrack(clip, 0);
                _SetVolume(0, 1f);
                m_SndSourcePlayingCurrentIdx = 0;
            }
            else
            {
                // use the source that is not playing
                int followingSourceIdx = m_AudioSources[0].isPlaying ? 1 : 0;
                _StartTrack(clip, followingSourceIdx);
                _SetVolume(followingSourceIdx, 0f);
                m_SndSourceFadingInFollowingIdx = followingSourceIdx;
            }
        }

        void _StartTrack(AudioClip clip, int soundSourceIdx)
        {
            m_AudioSources[soundSourceIdx].clip = clip;
            m_AudioSources[soundSourceIdx].loop = true;
            // This volume is temporary. Callers set the final level right after with _SetVolume.
            m_AudioSources[soundSourceIdx].volume = AnySourcePlays() ? 0f : 1f;
            m_AudioSources[soundSourceIdx].Stop();
            m_AudioSources[soundSourceIdx].Play();
            m_AudioSources[soundSourceIdx].spatialBlend = CurrSpatialBlend;
        }

        void _StopTrack(int soundSourceIdx)
        {
            m_AudioSources[soundSourceIdx].Stop();
        }

        void _SetVolume(int soundSourceIdx, float volume)
        {
            m_BaseVolume[soundSourceIdx] = volume;
            _RefreshVolume(soundSourceIdx);
        }

        void _RefreshVolume(int soundSourceIdx)
        {
            // The effective volume is the base volume times the distance factor, so a factor of 0
            // silences both sources whatever their base.
            m_AudioSources[soundSourceIdx].volume = m_BaseVolume[soundSourceIdx] * m_CurrentDistVolumeFactor;
        }

        float _GetVolume(int soundSourceIdx)
        {
            // Reads the applied volume, which already includes the distance factor, not the stored
            // base volume.
            return m_AudioSources[soundSourceIdx].volume;
        }

		public void SetDistVolumeFactor(float volumeFactor, float dur = 1f)
		{
			// The target includes the global ambient factor. When a ramp is already running, only
			// the target changes and the running coroutine follows it.
			m_TargetDistVolumeFactor = volumeFactor * CSingleton<CEnvironmentAudioManager>.Instance.AmbientVolumeFactor;
			// change only if diff, and no change running
			if (m_TargetDistVolumeFactor != m_CurrentDistVolumeFactor && !m_DistVolumeFactorChangeActive)
			{
				StartCoroutine(DistVolumeFactorGradChange(dur));
			}
		}

		private IEnumerator DistVolumeFactorGradChange(float dur = 1f)
		{
			m_DistVolumeFactorChangeActive = true;
			while (m_TargetDistVolumeFactor != m_CurrentDistVolumeFactor)
			{
				if (m_TargetDistVolumeFactor > m_CurrentDistVolumeFactor)
					m_CurrentDistVolumeFactor = Mathf.Min(m_CurrentDistVolumeFactor + Time.deltaTime / dur, m_TargetDistVolumeFactor);
				else
					m_CurrentDistVolumeFactor = Mathf.Max(m_CurrentDistVolumeFactor - Time.deltaTime / dur, m_TargetDistVolumeFactor);

				_RefreshVolume(0);
				_RefreshVolume(1);
				yield return null;
			}
			// Reaching 0 stops the sources and resets the period state. A non-zero factor on an
			// inactive source turns it back on, and the period loop then restarts its tracks.
			if (m_IsActive && m_CurrentDistVolumeFactor == 0)
				Deactivate();
			else if (!m_IsActive && m_CurrentDistVolumeFactor != 0)
				Activate();

			m_DistVolumeFactorChangeActive = false;
			yield break;
		}

		public void Activate()
		{
			m_IsActive = true;
		}

		// Resets playing tracks and day period based changes
		public void Deactivate()
		{
			// Both sources are stopped so AnySourcePlays is false, and reactivation then goes
			// through the simple start path.
			m_AudioSources[0].Stop();
			m_AudioSources[1].Stop();

            m_CurrDayPeriod = null;

			m_IsActive = false;
			m_BlendingActive = false;
		}

		/// <summary>
		/// Gets the clip for next time of day index (can be inherited).
		/// </summary>
		private AudioClip AudioGetNextAudioClip()
		{
			return GetAudioClipForDayPeriod(CGameTimeManager.Instance.nextDayPeriod);
		}

		/// <summary>
		/// Gets the clip for current time of day index (can be inherited).
		/// </summary>
		private AudioClip AudioGetCurrentAudioClip()
		{
			return GetAudioClipForDayPeriod(CGameTimeManager.Instance.currentDayPeriod);
		}
		
		private AudioClip GetAudioClipForDayPeriod(CGameTimeManager.CDayPeriod dayPeriod)
		{
			AudioReference audioClipRef = new AudioReference();
			// A period name outside these four leaves an empty reference, so GetClip returns null
			// and no track is played for it.
			switch (dayPeriod.m_IntName)
			{
				case "Morning":
					audioClipRef = m_AmbientAudio.AudioLoopMorning;
					break;
				case "Night":
					audioClipRef = m_AmbientAudio.AudioLoopNight;
					break;
				case "Evening":
					audioClipRef = m_AmbientAudio.AudioLoopEvening;
					break;
				case "Day":
					audioClipRef = m_AmbientAudio.AudioLoopDay;
					break;
			}
			return GetClip(audioClipRef);
		}

        private AudioClip GetClip(AudioReference ar)
        {
            if (ar.Clips == null || ar.Clips.Length == 0)
            {
                return null;
            }
            // One clip is picked at random from the list on every call, so the current and next
            // lookups can return different clips.
            return ar.Clips[Random.Range(0, ar.Clips.Length)];
        }

		#region Get info methods (for debug purposes)
		
		private float CurrSpatialBlend
		{
			get
			{
				return 0f;
			}
		}

		public AmbientAudio AmbientAudioPlayed
		{
			get { return m_AmbientAudio; }
		}

        public bool AnySoundSourcePlays
		{
			// Returns the active flag, not the playback state of the sources.
			get { return m_IsActive; }
		}

		public string GetInfo()
		{
            if (!m_IsActive)
			{
				if (m_AudioSources[0].isPlaying || m_AudioSources[1].isPlaying)
				{
					return "<color=red>ERROR: playing source tagged nonActive" + m_AmbientAudio.Name + "</color>";
				}
				return string.Empty;   // doesn't play sounds
			}
			// count actually playing sources for indication by info 
			int playingSrcCountCurr = 0;
			if (m_AudioSources[0].isPlaying) playingSrcCountCurr++;
			if (m_AudioSources[1].isPlaying) playingSrcCountCurr++;

			string retVal = string.Empty;
			if (m_BlendingActive)
				retVal += "<color=yellow>";
			else
				retVal += "<color=white>";
			retVal +=  m_AmbientAudio.Name + "</color>";
			retVal +=  ":   <color=green>ON</color> (active streams: " + playingSrcCountCurr + ")";

			// SOURCE INFO
			// sources of the main source
			AudioSource sourceCurr = m_AudioSources[m_SndSourcePlayingCurrentIdx];
			if (m_BlendingActive)
			{
				AudioSource sourceFollowing = m_AudioSources[m_SndSourceFadingInFollowingIdx];

				retVal += "\n" + sourceCurr.clip.name	+ "(" + m_BaseVolume[m_SndSourcePlayingCurrentIdx].ToString("F2") + ")"
						+ " - (" + m_BledingDonePerc.ToString("F2") + ") -> " 
						+ "(" + sourceFollowing.clip.name + "(" + m_BaseVolume[m_SndSourceFadingInFollowingIdx].ToString("F2") + ")"
						+ "ZX c" + m_SndSourcePlayingCurrentIdx + " f" + m_SndSourceFadingInFollowingIdx;
			}
			else
			{
				if (sourceCurr.clip == null)
				{
					retVal += "\n<color=red> ERROR: null clip in " + sourceCurr;
				}
				else
				{
					retVal += "\n" + sourceCurr.clip.name + "(" + m_BaseVolume[m_SndSourcePlayingCurrentIdx].ToString("F2") + ")";
				}

			}
			return retVal;
		}
	
		#endregion
	}
}
