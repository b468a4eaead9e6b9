/*
 * Whenever the component is enabled, starts every day ambience source and stops every night one; a
 * null array is skipped.
 */
using UnityEngine;
namespace ylands
{
    public class CStarterYlandAudio : MonoBehaviour
    {
        public AudioSource[] m_AudioSourcesDay = null;
        public AudioSource[] m_AudioSourcesNight = null;

        void OnEnable()
        {
            this.ToggleAudioSources(this.m_AudioSourcesDay, true);
            this.ToggleAudioSources(this.m_AudioSourcesNight, false);
        }

        void ToggleAudioSources(AudioSource[] sources, bool enable)
        {
            if (sources == null)
                return;

            // Every element is used directly, so each must be a valid AudioSource.
            foreach (AudioSource source in sources)
            {
                if (enable)
                    source.Play();
                else
                    source.Stop();
            }
        }
    }
}
