/*
 * Pools and configures audio sources for game sounds, plays one-off clips at a point, and fades
 * the global listener volume in and out. PlaySound takes an idle pooled source, or a new copy of a
 * prefab found at awake, routes it to a mixer group and copies settings from a template chosen by
 * sound type. It then skips the sound if it lies beyond the source's range from the camera, and
 * otherwise plays it. The two fade coroutines share fade state with OnApplicationFocus, which uses
 * that state to restore listener volume when the window regains focus.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace ylands
{
    public class CAudioManager : CSingleton<CAudioManager>, IOrderlyInitialized
    {
        private GameObject _soundSourcePrefab;
        /// <summary>
        /// Set by the fade coroutines while they run; OnApplicationFocus reads it so that regaining
        /// focus mid-fade resumes at the fade's current level.
        /// </summary>
        private bool _isFadeActive = false;
        private float _currentFadeVolume;

        /// <summary>
        /// Sources are never removed from this list; it only grows when every pooled source is busy
        /// playing.
        /// </summary>
        private List<AudioSource> _pooledSoundSources = new List<AudioSource>();
        /// <summary>
        /// Listener volume saved on focus loss; it is restored only when it was exactly 0 or 1.
        /// </summary>
        private float _storedGlobalAudioListenerVolume = 1f;


        void IOrderlyInitialized.OIAwake()
        {
            if (base.SingletonInit(this, true, true))
            {
                _soundSourcePrefab = GameObject.Find("Audio/DefaultEntSoundSource");

                // Handlers are attached only when SingletonInit succeeds; OIDestroy detaches them
                // either way, and removing a handler that was never added does nothing in C#.
                g.OnGameReady += HandleOnGameReady;
                g.OnCleanupStart += HandleGameExit;

                _storedGlobalAudioListenerVolume = 1f;
            }
        }

        void IOrderlyInitialized.OIDestroy()
        {
            g.OnGameReady -= HandleOnGameReady;
            g.OnCleanupStart -= HandleGameExit;

            base.SingletonDestroy();
        }

        private void HandleOnGameReady()
        {
            // Both fades are stopped by name before a new one starts, so two fades never change
            // AudioListener.volume at once. This only works because they were started by
            // these exact method names.
            StopCoroutine("FadeInGeneralVolume");
            StopCoroutine("FadeOutGeneralVolume");
            StartCoroutine("FadeInGeneralVolume");
        }

        private void HandleGameExit()
        {
            // Same stop-then-start order as on game ready, so a fade-out always replaces a running
            // fade-in.
            StopCoroutine("FadeInGeneralVolume");
            StopCoroutine("FadeOutGeneralVolume");
            StartCoroutine("FadeOutGeneralVolume");
        }

        /// <summary>
        /// Returns null on a dedicated server, for a null clip or for an out-of-range position;
        /// otherwise returns the source that is now playing.
        /// </summary>
        public AudioSource PlaySound(AudioClip clip, Vector3 worldPosition, ESoundType soundType, float volume = 1f, string debugName = "", bool shouldLoop = false)
        {
            if (g.IsDedicatedServer)
            {
                return null;
            }

            if (clip == null)
            {
                Debug.LogError("Trying to play null clip " + gameObject.name + " type " + soundType);
                return null;
            }

            // A source picked here for a sound that is then rejected stays idle in the pool and
            // can be picked again.
            AudioSource asrc = GetUnusedAudioSource();
            SetAudioSourceBasedOnType(asrc, soundType);
            // min distance to not play sounds which are far away.
            if (g.Camera != null && (Vector3.SqrMagnitude(worldPosition - g.Camera.transform.position) > (asrc.maxDistance * asrc.maxDistance)))
            {
                return null;
            }

            asrc.playOnAwake = false;
            asrc.clip = clip;
            asrc.transform.position = worldPosition;
            // Scales the volume the template just set: a template volume of 0.8 and a volume
            // argument of 0.5 give 0.4.
            asrc.volume *= volume;
            asrc.loop = shouldLoop;
            asrc.Play();
            return asrc;
        }

        #region Sound source creation

        /// <summary>
        /// Picks the mixer group and template from the sound type. Quiet and Loud variants share
        /// their base type's group and differ only in template. When copyFromTemplate is false,
        /// only the output group is set.
        /// </summary>
        public static void SetAudioSourceBasedOnType(AudioSource asrc, ESoundType soundType, bool copyFromTemplate = true)
        {
			AudioSource templateAS = null;
			CMasterMixer mm = CSingleton<CMasterMixer>.Instance;
			if (soundType == ESoundType.StepSoundCreature)
			{
				asrc.outputAudioMixerGroup = mm.GroupFootstepsCreatures;
				templateAS = mm.ASTemplateFootstepsCreatures;
			}
			else if (soundType == ESoundType.StepSoundCreatureQuiet)
			{
				asrc.outputAudioMixerGroup = mm.GroupFootstepsCreatures;
				templateAS = mm.ASTemplateFootstepsCreaturesQuiet;
			}
			else if (soundType == ESoundType.StepSoundCreatureLoud)
			{
				asrc.outputAudioMixerGroup = mm.GroupFootstepsCreatures;
				templateAS = mm.ASTemplateFootstepsCreaturesLoud;
			}
			else if (soundType == ESoundType.StepSoundsPlayer)
			{
				asrc.outputAudioMixerGroup = mm.GroupFootstepsPlayer;
				templateAS = mm.ASTemplateFootstepsPlayer;
			}
			else if (soundType == ESoundType.CreatureSound)
			{
				asrc.outputAudioMixerGroup = mm.GroupCreatures;
				templateAS = mm.ASTemplateCreatures;
			}
			else if (soundType == ESoundType.CreatureSoundQuiet)
			{
				asrc.outputAudioMixerGroup = mm.GroupCreatures;
				templateAS = mm.ASTemplateCreaturesQuiet;
			}
			else if (soundType == ESoundType.CreatureSoundLoud)
			{
				asrc.outputAudioMixerGroup = mm.GroupCreatures;
				templateAS = mm.ASTemplateCreaturesLoud;
			}
			else if (soundType == ESoundType.ImpactSound)
			{
				asrc.outputAudioMixerGroup = mm.GroupImpact;
				templateAS = mm.ASTemplateImpact;
			}
			else if (soundType == ESoundType.GeneralSFX)
			{
				asrc.outputAudioMixerGroup = mm.GroupSFX;
				templateAS = mm.ASTemplateGenFX;
			}
			else if (soundType == ESoundType.ObjectFallSound)
			{
				asrc.outputAudioMixerGroup = mm.GroupObjectFall;
				// ObjectFallSound has its own mixer group but uses the same template as
				// ObjectSound.
				templateAS = mm.ASTemplateObject;
			}
			else if (soundType == ESoundType.ObjectSound)
			{
				asrc.outputAudioMixerGroup = mm.GroupObject;
				templateAS = mm.ASTemplateObject;
			}
			else if (soundType == ESoundType.ObjectSoundQuiet)
			{
				asrc.outputAudioMixerGroup = mm.GroupObject;
				templateAS = mm.ASTemplateObjectQuiet;
			}
			else if (soundType == ESoundType.ObjectSoundLoud)
			{
				asrc.outputAudioMixerGroup = mm.GroupObject;
				templateAS = mm.ASTemplateObjectLoud;
			}
			else if (soundType == ESoundType.PlayerSFXSound)
			{
				asrc.outputAudioMixerGroup = mm.GroupPlayerSFX;
				templateAS = mm.ASTemplatePlayerSFX;
			}
			else if (soundType == ESoundType.AmbientSound)
			{
				asrc.outputAudioMixerGroup = mm.GroupAmbient;
				templateAS = mm.ASTemplateAmbient;
			}
			else if (soundType == ESoundType.PlayerVOSound)
			{
				asrc.outputAudioMixerGroup = mm.GroupPlayerVO;
				templateAS = mm.ASTemplatePlayerVO;
			}
			else if (soundType == ESoundType.Music)
			{
				// Music never gets a template, so its volume is reset to 1 here instead.
				asrc.outputAudioMixerGroup = mm.GroupMusic;
				// no template required for music
				if (copyFromTemplate) asrc.volume = 1f;
			}
			else
			{
				// The source is left unchanged for any type not listed above.
				Debug.LogError("unhandled category " + soundType);
				return;
			}

			// last - copy from template
			if (copyFromTemplate)
			{
				// For Music a null template is expected, because templateAS is never assigned in
				// that branch, so the error is logged only for other types.
				if (templateAS == null)
				{
					if (soundType != ESoundType.Music)
					{
						Debug.LogError("null template " + soundType);
					}
				}
				else
				{
					CopyASTemplateValues(asrc, templateAS);
				}
			}
        }
		
		/// <summary>
		/// Copies range, spatial and playback settings. Clip, loop, playOnAwake and output group
		/// are not copied, so the group chosen earlier survives.
		/// </summary>
		private static void CopyASTemplateValues(AudioSource newAS, AudioSource templateAS)
		{
			newAS.maxDistance = templateAS.maxDistance;
			newAS.dopplerLevel = templateAS.dopplerLevel;
			newAS.minDistance = templateAS.minDistance;
			newAS.panStereo = templateAS.panStereo;
			newAS.pitch = templateAS.pitch;
			newAS.priority = templateAS.priority;
			newAS.reverbZoneMix = templateAS.reverbZoneMix;
			newAS.rolloffMode = templateAS.rolloffMode;
			newAS.spatialBlend = templateAS.spatialBlend;
			newAS.spatialize = templateAS.spatialize;
			newAS.spatializePostEffects = templateAS.spatializePostEffects;
			newAS.spread = templateAS.spread;
			newAS.velocityUpdateMode = templateAS.velocityUpdateMode;
			newAS.volume = templateAS.volume;
		}

        #region Objects pooling

        /// <summary>
        /// Scans the pool in order and returns the first source that is not playing. It creates a
        /// new pooled source only when all are busy.
        /// </summary>
        protected AudioSource GetUnusedAudioSource()
        {
            for (int i = 0; i < _pooledSoundSources.Count; ++i)
            {
                AudioSource source = _pooledSoundSources[i];
                if (!source.isPlaying)
                {
                    // swap to back
                    _pooledSoundSources.Swap(i, _pooledSoundSources.Count - 1);
                    return source;
                }
            }

            GameObject copy = GameObject.Instantiate(_soundSourcePrefab);
            AudioSource newAudioSource = copy.GetComponent<AudioSource>();

            _pooledSoundSources.Add(newAudioSource);
            return newAudioSource;
        }
        #endregion

        #endregion

        /// <summary>
        /// Bypasses the pool: a new GameObject is created for each call and routed to the SFX
        /// group. It is destroyed 0.25 s after the clip's length, so a 2 s clip is removed at 2.25
        /// s.
        /// </summary>
        public static AudioSource PlayClipAtPoint(AudioClip clip, Vector3 pos, float volume = 1f, bool is3D = true)
        {
            if (clip == null)
            {
                return null;
            }

            GameObject gameObject = new GameObject("AudioSource_" + clip.name);
            gameObject.transform.position = pos;
            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.outputAudioMixerGroup = CMasterMixer.Instance.GroupSFX;
            audioSource.clip = clip;
            audioSource.volume = volume;
            audioSource.spatialBlend = is3D ? 1f : 0f;

            audioSource.Play();
            UnityEngine.Object.Destroy(gameObject, audioSource.clip.length + 0.25f);
            return audioSource;
        }
		
        /// <summary>
        /// Raises volume by a third per second, so it goes from 0 to 1 in about 3 s, or from 0.5 in
        /// about 1.5 s. The loop stops once volume reaches 1.
        /// </summary>
        private IEnumerator FadeInGeneralVolume()
        {
            _isFadeActive = true;

            while (AudioListener.volume < 1f)
            {
                AudioListener.volume += Time.deltaTime / 3f;
                _currentFadeVolume = AudioListener.volume;
                yield return null;
            }

            _isFadeActive = false;
        }

        /// <summary>
        /// Lowers volume by 1 per second, so full volume falls to silence in about 1 s.
        /// </summary>
        private IEnumerator FadeOutGeneralVolume()
        {
            _isFadeActive = true;

            while (AudioListener.volume > 0f)
            {
                AudioListener.volume -= Time.deltaTime;
                _currentFadeVolume = AudioListener.volume;
                yield return null;
            }

            _isFadeActive = false;
        }

        /// <summary>
        /// Mutes on focus loss after saving the current level. On regain, a running fade takes
        /// precedence. A stored 0 or 1 is restored as is, and any other stored value, such as 0.4,
        /// becomes 1.
        /// </summary>
        void OnApplicationFocus(bool focusGained)
        {
            if (!focusGained)
            {
                _storedGlobalAudioListenerVolume = AudioListener.volume;
                AudioListener.volume = 0f;
            }
            else
            {
                if (_isFadeActive)
                {
                    AudioListener.volume = _currentFadeVolume;
                }
                else if (_storedGlobalAudioListenerVolume == 0f || _storedGlobalAudioListenerVolume == 1f)
                {
                    AudioListener.volume = _storedGlobalAudioListenerVolume;
                }
                else
                {
                    AudioListener.volume = 1f;
                }
            }
        }
    }
}
