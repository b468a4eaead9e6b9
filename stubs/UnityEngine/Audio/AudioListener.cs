// Stand-in for the engine (UnityEngine.AudioListener): the master volume and pause, kept.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
        static float s_Volume = 1f;

        public static float volume { get { return s_Volume; } set { s_Volume = Mathf.Clamp01(value); } }
        public static bool pause { get; set; }
    }
}
