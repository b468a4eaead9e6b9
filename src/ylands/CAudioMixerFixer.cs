using UnityEngine;
using System;

namespace ylands
{
	// This component can be used to ease fitting of custom audio system to existing one 
	// that is based on different prepared classes
	public class CAudioMixerFixer : MonoBehaviour
	{	
		public enum EVolume 
		{
			QUIET,
			/// <summary>
			/// The NORMAL value is used as a default here and in the editor, so its position in the
			/// enum must not change.
			/// </summary>
			NORMAL, // 50 - do not change - so that nothing breaks
			LOUD,
		}
		
		// if setting audio through AudioSource inspector tags,
		// then if stated, this setting will not create a default -
		// in such case, all fields must be set
		public bool m_IgnoreTemplate;

		// Type of sound source
		public ESoundType m_SoundType = ESoundType.ObjectSound;

		// Mixer volume - controlls ot mimenum distance/target mixer channel volume
		public EVolume m_Volume = EVolume.NORMAL;

		#region Unity event methods		

		private void Awake()
		{
			// Subscribes first, so a mixer that is set up later still raises the event. OnDestroy
			// removes the handler again.
			CMasterMixer.OnMasterMixerInited += HandleMasterMixerInit;
			// if the master mixer is not yet initied, the audio sources are set when it is
			if (CMasterMixer.Instance != null)
			{
				SetAudioSources();
			}
		}

		private void OnDestroy()
		{
			CMasterMixer.OnMasterMixerInited -= HandleMasterMixerInit;
		}

		#endregion
		
		#region Called by events

		private void HandleMasterMixerInit()
		{
			SetAudioSources();
		}
		
		#endregion 
		
		#region Implementation
		
		private void SetAudioSources()
		{
			AudioSource[] asources = GetComponents<AudioSource>();
			foreach(AudioSource asrc in asources)
			{
				SetAudioSource(asrc);
			}
		}
		
		private void SetAudioSource(AudioSource audioSource)
		{
			float minimalDist = 0;
			// Maps the volume setting to a minimum distance: LOUD 500, NORMAL 50, anything else 5.
			// GetSoundTypeForWeight turns that into a sound type.
			if (m_Volume == EVolume.LOUD)
			{
				minimalDist = 500f;
			}
			else if (m_Volume == EVolume.NORMAL)
			{
				minimalDist = 50f;
			}
			else
			{
				minimalDist = 5f;
			}
			if (audioSource != null)
			{
				// When m_IgnoreTemplate is set, only the mixer group is assigned and the inspector
				// values are kept.
				CAudioManager.SetAudioSourceBasedOnType(audioSource, CMasterMixer.GetSoundTypeForWeight(m_SoundType, minimalDist), !m_IgnoreTemplate);
			}
		}
		
		#endregion
	}
}
