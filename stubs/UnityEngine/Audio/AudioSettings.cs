// Stand-in for the engine (UnityEngine.AudioSettings / AudioConfiguration): the output configuration, with plain values.
namespace UnityEngine
{
    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }

    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
        public int dspBufferSize;
        public int sampleRate;
        public int numRealVoices;
        public int numVirtualVoices;
    }

    public sealed class AudioSettings
    {
        static AudioConfiguration s_Configuration = new AudioConfiguration
        {
            speakerMode = AudioSpeakerMode.Stereo,
            dspBufferSize = 1024,
            sampleRate = 48000,
            numRealVoices = 32,
            numVirtualVoices = 512
        };

        public static AudioConfiguration GetConfiguration() { return s_Configuration; }

        /// <summary>
        /// Only stores the configuration and always returns true, whereas Unity restarts the audio
        /// system with it and can fail.
        /// </summary>
        public static bool Reset(AudioConfiguration config)
        {
            s_Configuration = config;
            return true;
        }
    }
}
