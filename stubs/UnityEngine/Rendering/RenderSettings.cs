// Stand-in for the engine (UnityEngine.RenderSettings): the scene's fog and ambient values, kept.
namespace UnityEngine
{
    public sealed class RenderSettings : Object
    {
        /// <summary>
        /// Plain statics here; in Unity they are the active scene's settings.
        /// </summary>
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; } = Color.gray;
        public static Color ambientSkyColor { get => ambientLight; set => ambientLight = value; }
        public static float ambientIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
    }
}
