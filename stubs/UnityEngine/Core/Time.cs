// Stand-in for the engine (UnityEngine.Time): frame times kept by EngineLoop.
namespace UnityEngine
{
    public static class Time
    {
        static float s_LevelLoadTime;

        public static float time { get; private set; }
        public static float deltaTime { get { return inFixedTimeStep ? fixedDeltaTime : s_DeltaTime; } }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// This stub returns deltaTime as it is, while Unity returns a smoothed deltaTime.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// This stub has a fixed internal constant, while Unity's maximumDeltaTime is a public
        /// property that can be set.
        /// </summary>
        internal const float maximumDeltaTime = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static int renderedFrameCount { get { return frameCount; } }
        public static float realtimeSinceStartup { get { return (float)EngineLoop.RealTime; } }
        public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
        internal static bool inFixedTimeStep { get; set; }

        static float s_DeltaTime;

        internal static void BeginFrame(float unscaledDelta)
        {
            frameCount++;
            unscaledDeltaTime = unscaledDelta;
            unscaledTime += unscaledDelta;
            s_DeltaTime = unscaledDelta * timeScale;
            time += s_DeltaTime;
        }

        internal static void LevelLoaded() { s_LevelLoadTime = time; }
    }
}
