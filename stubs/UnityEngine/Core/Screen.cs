// Stand-in for the engine (UnityEngine.Screen): a window of fixed plain size; what is set is kept.
namespace UnityEngine
{
    public static class Screen
    {
        static Resolution s_Current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width { get { return s_Current.width; } }
        public static int height { get { return s_Current.height; } }
        public static bool fullScreen { get; set; }
        public static Resolution currentResolution { get { return s_Current; } }
        public static Resolution[] resolutions { get { return new[] { s_Current }; } }

        /// <summary>
        /// The new size takes effect at once in this stub, while Unity applies a resolution switch
        /// only when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Current = new Resolution { width = width, height = height, refreshRate = s_Current.refreshRate };
            fullScreen = fullscreen;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return string.Format("{0} x {1} @ {2}Hz", width, height, refreshRate); }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        /// <summary>
        /// This stub does nothing here, while Unity sets the cursor image.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }
}
