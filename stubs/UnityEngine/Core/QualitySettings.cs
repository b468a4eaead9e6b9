// Stand-in for the engine (UnityEngine.QualitySettings): nothing is rendered; each setting keeps what is set.
namespace UnityEngine
{
    public static partial class QualitySettings
    {
        /// <summary>
        /// Keeps any number, while Unity takes 0, 2, 4 or 8.
        /// </summary>
        public static int antiAliasing { get; set; }
        public static int asyncUploadBufferSize { get; set; } = 4;
        public static int asyncUploadTimeSlice { get; set; } = 2;
        public static bool billboardsFaceCameraPosition { get; set; }
        public static float lodBias { get; set; } = 1f;
        public static int maxQueuedFrames { get; set; } = 2;
        public static int maximumLODLevel { get; set; }
        public static int particleRaycastBudget { get; set; } = 256;
        public static bool realtimeReflectionProbes { get; set; }
        public static float shadowCascade2Split { get; set; } = 1f / 3f;
        public static Vector3 shadowCascade4Split { get; set; } = new Vector3(0.0667f, 0.2f, 0.4667f);
        public static int shadowCascades { get; set; }
        public static float shadowDistance { get; set; } = 150f;
        public static float shadowNearPlaneOffset { get; set; } = 3f;
        public static int vSyncCount { get; set; }
    }
}
