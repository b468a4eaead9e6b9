// Stand-in for the engine (UnityEngine.AudioSource): keeps its settings; a played clip counts as playing until its length
// has passed (in game time, at the source's pitch); no sound is made.
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
    public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }

    public sealed class AudioSource : Behaviour
    {
        float m_StartTime = -1f;
        bool m_Paused;
        float m_PausedAt;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        /// <summary>
        /// Only stored here, since nothing starts playback when the source wakes, whereas Unity
        /// plays the clip then.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public bool spatializePostEffects { get; set; }
        public float panStereo { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

        /// <summary>
        /// Playback is measured in game time, so the time scale stretches it, whereas Unity's audio
        /// clock runs regardless of Time.timeScale.
        /// </summary>
        float Elapsed => (m_Paused ? m_PausedAt : Time.time) - m_StartTime;

        public float time
        {
            get
            {
                if (m_StartTime < 0f || clip == null || clip.length <= 0f)
                    return 0f;
                float t = Elapsed * Mathf.Abs(pitch);
                return loop ? t % clip.length : Mathf.Min(t, clip.length);
            }
        }

        public bool isPlaying
        {
            get
            {
                if (m_StartTime < 0f || m_Paused || clip == null || !isActiveAndEnabled)
                    return false;
                if (loop)
                    return true;
                if (Elapsed * Mathf.Abs(pitch) < clip.length)
                    return true;
                m_StartTime = -1f;
                return false;
            }
        }

        public void Play()
        {
            m_StartTime = Time.time;
            m_Paused = false;
        }

        public void PlayDelayed(float delay)
        {
            m_StartTime = Time.time + delay;
            m_Paused = false;
        }

        public void Stop()
        {
            m_StartTime = -1f;
            m_Paused = false;
        }

        public void Pause()
        {
            if (m_StartTime < 0f || m_Paused)
                return;
            m_Paused = true;
            m_PausedAt = Time.time;
        }

    }
}
