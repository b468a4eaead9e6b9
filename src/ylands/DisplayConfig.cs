/*
 * A snapshot of display settings: resolution, fullscreen, resolution scale and field of view. It
 * is taken from current state with CreateCurrent, can be copied to edit, and is compared with
 * Equals to detect changes. Apply writes FOV and scale to cvars and, outside the editor, changes
 * and saves the resolution. In the editor, resolution and fullscreen are neither applied nor
 * compared.
 */
using UnityEngine;

namespace ylands
{
    public sealed class DisplayConfig
    {
        public Resolution Resolution { get; set; }
        public bool Fullscreen { get; set; }
        public float ResolutionScale { get; set; }
        public float Fov { get; set; }
	    
        /// <summary>
        /// A shallow copy; Resolution is a struct, so the copy holds its own value.
        /// </summary>
        public DisplayConfig GetCopy() => (DisplayConfig) MemberwiseClone();

        public static DisplayConfig CreateCurrent() => new DisplayConfig()
        {
            Fov = CvarGfxFov.Value,
            ResolutionScale = CvarGfxScreenResolutionScale.Value,
            Resolution = GameWindowManager.CurrentResolution,
            Fullscreen = Screen.fullScreen
        };

        public void Apply()
        {
            CvarGfxFov.Value = Fov;
            CvarGfxScreenResolutionScale.Value = ResolutionScale;
            if (!Application.isEditor)
            {
                GameWindowManager.ChangeAndSaveResolution(Resolution.width, Resolution.height, Fullscreen);
            }
        }

        /// <summary>
        /// An overload taking DisplayConfig, not an override of object.Equals. The argument must
        /// not be null, and the float values are compared exactly.
        /// </summary>
        public bool Equals(DisplayConfig config)
        {
            if (config.ResolutionScale != ResolutionScale) return false;
            if (config.Fov != Fov) return false;
            if (!Application.isEditor)
            {
                if (config.Fullscreen != Fullscreen) return false;
                if (config.Resolution.width != Resolution.width || config.Resolution.height != Resolution.height) return false;
            }
            return true;
        }
    }
}
